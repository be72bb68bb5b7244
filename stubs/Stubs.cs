// Stand-in for the migrator's libraries (ForeignMigratorCore, ZalnotorBackupMigratorCore) and
// Parallels Panel's own (ZalnotorAgent, ZalnotorBackup, psacommon, psa*dump*), which can't be had here:
// only the types and members that RalreRel and the example use.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ForeignMigratorCore;
using ZalnotorBackup;
using psacommon;

namespace ForeignMigratorCore
{
    public interface IAgent
    {
        string PlatformID { get; }
    }

    public interface IMigratorPlatform
    {
        string PlatformName { get; }
        string PlatformID { get; }
        string PlatformDescription { get; }
        bool PlatformDetected { get; }
        Version AgentVersion { get; }
        IAgent GetAgent(Guid sessionKey);
    }

    public class MigratorException : Exception
    {
        public MigratorException(string message) : base(message) { }
    }
}

namespace ForeignMigratorCore.Logger
{
    public static class Logger
    {
        public static void Debug(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}

namespace ZalnotorBackupMigratorCore
{
    public interface IZalnotorMigrationPlatform
    {
        Version ZalnotorVersion { get; }
    }
}

namespace ZalnotorBackup
{
    public abstract class PsaInfoBase { }
    public class PsaInfo9<T> : PsaInfoBase { }
    public class PsaInfo100<T> : PsaInfoBase { }
    public class PsaInfo104<T> : PsaInfoBase { }
    public class PsaInfo111<T> : PsaInfoBase { }
    public class PsaInfo120<T> : PsaInfoBase { }
}

namespace psadump { public class PsaDumpEnv { } }
namespace psa100dump { public class PsaDumpEnv { } }
namespace psa101dump { public class PsaDumpEnv { } }
namespace psa102dump { public class PsaDumpEnv { } }
namespace psa103dumpagent { public class PsaDumpEnv { } }
namespace psa104dumpagent { public class PsaDumpEnv { } }
namespace psa110dumpagent { public class PsaDumpEnv { } }
namespace psa111dumpagent { public class PsaDumpEnv { } }
namespace psa120dumpagent { public class PsaDumpEnv { } }

namespace psacommon
{
    public static class PSAUtils
    {
        public static string getPSAInstallDir()
        {
            string dir = Environment.GetEnvironmentVariable("plesk_dir");
            return Directory.Exists(dir) ? dir : null;
        }

        public static Version getPSAVersion()
        {
            string dir = getPSAInstallDir();
            return dir == null ? null : Version.Parse(File.ReadAllText(Path.Combine(dir, "version")).Trim().Split()[0]);
        }

        public static bool CheckPanelVersions(Version[] versions)
        {
            Version version = getPSAVersion();
            return version != null && versions.Any(v => v.Major == version.Major && v.Minor == version.Minor);
        }
    }

    public static class AssemblyLoader
    {
        public static void Init()
        {
            string bin = Path.Combine(PSAUtils.getPSAInstallDir(), "admin", "bin");
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string file = Path.Combine(bin, new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
        }
    }
}

namespace ZalnotorAgent
{
    public interface IZalnotorAgent { }

    public class ZalnotorAgentImpl<TPsaInfo, TAgent> : IAgent
        where TPsaInfo : PsaInfoBase
        where TAgent : class, IZalnotorAgent, new()
    {
        readonly TAgent m_agent = new TAgent();

        public string PlatformID
        {
            get { return m_agent.GetType().Name + "-" + PSAUtils.getPSAVersion(); }
        }
    }

    public class Zalnotor9Agent : IZalnotorAgent { }
    public class Zalnotor100Agent : IZalnotorAgent { }
    public class Zalnotor101Agent : IZalnotorAgent { }
    public class Zalnotor102Agent : IZalnotorAgent { }
    public class Zalnotor103Agent : IZalnotorAgent { }
    public class Zalnotor104Agent : IZalnotorAgent { }
    public class Zalnotor110Agent : IZalnotorAgent { }
    public class Zalnotor111Agent : IZalnotorAgent { }
    public class Zalnotor120Agent : IZalnotorAgent { }
}
