/*
 * Adapts the installed panel to the migrator's platform interfaces, with one closed generic
 * subclass for each group of supported panel releases. Each subclass binds an info type, an agent
 * type and a detector type. The detector's PlatformDetected check decides whether GetAgent hands
 * out the agent. The detector and the agent are each created on first use and then reused by the
 * same instance. A static constructor initialises the assembly loader, but only when PSAUtils
 * reports an install directory.
 */
using System;
using System.Linq;
using ZalnotorBackupMigratorCore;
using ForeignMigratorCore;
using ZalnotorAgent;
using ZalnotorBackup;
using psacommon;

namespace RalreRel
{
    /// <summary>
    /// TPsaInfo and TAgent are passed on to ZalnotorAgentImpl, and TPlatform supplies detection;
    /// the new() constraints let the lazy properties below construct them without arguments.
    /// </summary>
    public class RalreRelImpl<TPsaInfo, TAgent, TPlatform> : IZalnotorMigrationPlatform, IMigratorPlatform 
        where TPsaInfo : PsaInfoBase
        where TAgent : class, IZalnotorAgent, new()
        where TPlatform : class, IZalnotorPlatform, new()
    {
        /// <summary>
        /// Runs once for each distinct set of type arguments, so each subclass below triggers it
        /// separately; when getPSAInstallDir returns null, the loader is not initialised and
        /// nothing is logged.
        /// </summary>
        static RalreRelImpl()
        {
            if (PSAUtils.getPSAInstallDir() != null)
            {
                ForeignMigratorCore.Logger.Logger.Debug("Init AssemblyLoader for Parallels Panel");

                AssemblyLoader.Init();
            }
        }

        /// <summary>
        /// Holds the detector after first access; default(TPlatform) is null because TPlatform is
        /// constrained to a class.
        /// </summary>
        TPlatform m_platform = default(TPlatform);
        private TPlatform Platform
        {
            get
            {
                // Creates the detector lazily, so constructing a subclass does not instantiate it.
                if (m_platform == null)
                    m_platform = new TPlatform();

                return m_platform;
            }
        }

        /// <summary>
        /// Holds the agent after first access, built from ZalnotorAgentImpl with this class's type
        /// arguments.
        /// </summary>
        IAgent m_agent;
        private IAgent Agent
        {
            get
            {
                // GetAgent and PlatformID both go through this getter, so they share one agent
                // instance.
                if (m_agent == null)
                    m_agent = new ZalnotorAgentImpl<TPsaInfo, TAgent>();

                return m_agent;
            }
        }

        public Version AgentVersion
        {
            get
            {
                // Reports the version of the assembly that defines IZalnotorAgent, not the version
                // of the installed panel.
                return typeof(IZalnotorAgent).Assembly.GetName().Version;
            }
        }

        public string PlatformName
        {
            get 
            { 
                // Appends the Version's string form, so a two-part version such as 10.4 ends the
                // name with "10.4".
                return "Parallels Panel " + PSAUtils.getPSAVersion(); 
            }
        }

        public string PlatformID
        {
            get
            {
                // Reading this creates the agent if it does not exist yet, without checking
                // PlatformDetected first.
                return Agent.PlatformID;
            }
        }

        public bool PlatformDetected
        {
            get
            {
                // Only the detector object is cached; the version check it performs runs again on
                // every read.
                bool bRes = Platform.PlatformDetected;
                ForeignMigratorCore.Logger.Logger.Debug(string.Format("{0}::PlatformDetected: ({1})", GetType(), bRes));
                return bRes;
            }
        }

        public IAgent GetAgent(Guid sessionKey)
        {
            // Refuses to return an agent unless this subclass's detector matches the installed
            // panel.
            if (!PlatformDetected)
                throw new MigratorException(string.Format("Could not get Agent for Platform ({0})", PlatformName));

            ForeignMigratorCore.Logger.Logger.Debug(string.Format("{0}::GetAgent", GetType()));
            return Agent;
        }

        public string PlatformDescription
        {
            get
            {
                // Uses the same version source as PlatformName, formatted into a longer
                // description.
                return string.Format("Migration from Parallels Panel {0} for Windows", PSAUtils.getPSAVersion());
            }
        }

        public Version ZalnotorVersion
        {
            get
            { 
                // Returns the installed panel version, unlike AgentVersion, which reports the
                // agent assembly.
                return PSAUtils.getPSAVersion();
            }
        }
    }

    /// <summary>
    /// Detection contract that each per-release class implements; the base class reads it through
    /// TPlatform.
    /// </summary>
    public interface IZalnotorPlatform
    {
        bool PlatformDetected { get; }
    }
    
    /// parallels panel 9.x
    public class Zalnotor9Platform : IZalnotorPlatform
    {
        public bool PlatformDetected
        {
            get 
            {
                // Passes all 9.x versions this class accepts in one array; whether the installed
                // panel counts as a match is decided by CheckPanelVersions.
                bool bRes = PSAUtils.CheckPanelVersions(
                    new[] { new Version(9, 0), new Version(9, 2), new Version(9, 3), new Version(9,5) }
                    );
                return bRes; 
            }
        }
    }

    /// <summary>
    /// Binds the 9.x info type, dump environment, agent and detector, and adds no members of its
    /// own.
    /// </summary>
    public class Zalnotor9MigratorPlatformImpl : RalreRelImpl<PsaInfo9<psadump.PsaDumpEnv>, Zalnotor9Agent, Zalnotor9Platform>
    {
    }

    /// parallels panel 10.0.x
    public class Zalnotor100Platform : IZalnotorPlatform
    {
        public bool PlatformDetected
        {
            get
            {
                bool bRes =
                    PSAUtils.CheckPanelVersions(
                    new[] { new Version(10, 0) }
                        );

                return bRes;
            }
        }
    }

    public class Zalnotor100MigratorPlatformImpl
        : RalreRelImpl<PsaInfo100<psa100dump.PsaDumpEnv>, Zalnotor100Agent, Zalnotor100Platform>
    {
        /// <summary>
        /// Only chains to the base constructor; the lazy fields stay empty until they are first
        /// used.
        /// </summary>
        public Zalnotor100MigratorPlatformImpl()
            : base()
        {
        }
    }

    /// parallels panel 10.1.x
    public class Zalnotor101Platform : IZalnotorPlatform
    {
        public bool PlatformDetected
        {
            get
            {
                bool bRes =
                    PSAUtils.CheckPanelVersions(
                        new[] { new Version(10, 1) }
                        );

                return bRes;
            }
        }
    }

    public class Zalnotor101MigratorPlatformImpl
        : RalreRelImpl<PsaInfo100<psa101dump.PsaDumpEnv>, Zalnotor101Agent, Zalnotor101Platform>
    {
    }

    /// parallels panel 10.2.x
    public class Zalnotor102Platform : IZalnotorPlatform
    {
        public bool PlatformDetected
        {
            get
            {
                bool bRes =
                    PSAUtils.CheckPanelVersions(
                    new[] { new Version(10, 2) }
                        );

                return bRes;
            }
        }
    }

    public class Zalnotor102MigratorPlatformImpl
        : RalreRelImpl<PsaInfo100<psa102dump.PsaDumpEnv>, Zalnotor102Agent, Zalnotor102Platform>
    {
    }

    /// parallels panel 10.3.x
    public class Zalnotor103Platform : IZalnotorPlatform
    {
        public bool PlatformDetected
        {
            get
            {
                bool bRes =
                    PSAUtils.CheckPanelVersions(
                    new[] { new Version(10, 3) }
                        );

                return bRes;
            }
        }
    }

    public class Zalnotor103MigratorPlatformImpl
        : RalreRelImpl<PsaInfo100<psa103dumpagent.PsaDumpEnv>, Zalnotor103Agent, Zalnotor103Platform>
    {
    }

    /// parallels panel 10.4.x
    public class Zalnotor104Platform : IZalnotorPlatform
    {
        public bool PlatformDetected
        {
            get
            {
                bool bRes =
                    PSAUtils.CheckPanelVersions(
                    new[] { new Version(10, 4) }
                        );

                return bRes;
            }
        }
    }

    public class Zalnotor104MigratorPlatformImpl
        : RalreRelImpl<PsaInfo104<psa104dumpagent.PsaDumpEnv>, Zalnotor104Agent, Zalnotor104Platform>
    {
    }

    /// parallels panel 11.0.x
    public class Zalnotor110Platform : IZalnotorPlatform
    {
        public bool PlatformDetected
        {
            get
            {
                bool bRes =
                    PSAUtils.CheckPanelVersions(
                    new[] { new Version(11, 0) }
                        );

                return bRes;
            }
        }
    }

    /// <summary>
    /// Reuses the PsaInfo104 info type from the 10.4 binding but pairs it with its own dump
    /// environment and agent.
    /// </summary>
    public class Zalnotor110MigratorPlatformImpl
        : RalreRelImpl<PsaInfo104<psa110dumpagent.PsaDumpEnv>, Zalnotor110Agent, Zalnotor110Platform>
    {
    }

    /// parallels panel 11.1.x , 11.5.x
    public class Zalnotor111Platform : IZalnotorPlatform
    {
        public bool PlatformDetected
        {
            get
            {
                // Versions 11.1 and 11.5 share this single binding, so both are served by the
                // PsaInfo111 types.
                bool bRes =
                    PSAUtils.CheckPanelVersions(
                    new[] { new Version(11, 1), new Version(11, 5) }
                        );

                return bRes;
            }
        }
    }

    public class Zalnotor111MigratorPlatformImpl
        : RalreRelImpl<PsaInfo111<psa111dumpagent.PsaDumpEnv>, Zalnotor111Agent, Zalnotor111Platform>
    {
    }

    /// parallels panel 12.0.x , 11.6.x
    public class Zalnotor120Platform : IZalnotorPlatform
    {
        public bool PlatformDetected
        {
            get
            {
                // Groups 11.6 with 12.0 rather than with the 11.1 class, so an 11.6 panel is
                // served by the PsaInfo120 types.
                bool bRes =
                    PSAUtils.CheckPanelVersions(
                    new[] { new Version(11, 6), new Version(12, 0) }
                        );

                return bRes;
            }
        }
    }

    public class Zalnotor120MigratorPlatformImpl
        : RalreRelImpl<PsaInfo120<psa120dumpagent.PsaDumpEnv>, Zalnotor120Agent, Zalnotor120Platform>
    {
    }
}
