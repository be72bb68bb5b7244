/*
 * Tests RalreRel's platforms against a faked panel install. Panel points the process-wide
 * plesk_dir variable at a temp folder holding a version file, or clears it, and each test calls it
 * before querying platforms. FirstUseLog loads a fresh copy of RalreRel and captures
 * Console.Error, where the stub logger writes, to see what first use of a platform class sets up.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using ForeignMigratorCore;
using ZalnotorAgent;
using ZalnotorBackup;
using Xunit;

namespace RalreRel.Tests
{
    // One class: plesk_dir is process-wide, so these tests must not run in parallel.
    public class PlatformTests
    {
        /// <summary>
        /// The version text is written exactly as given; a null version sets plesk_dir to null,
        /// which removes the variable, so no install directory is found.
        /// </summary>
        static string Panel(string version)
        {
            string dir = null;
            if (version != null)
            {
                dir = Directory.CreateTempSubdirectory().FullName;
                File.WriteAllText(Path.Combine(dir, "version"), version);
            }
            Environment.SetEnvironmentVariable("plesk_dir", dir);
            return dir;
        }

        /// <summary>
        /// New instances on each call, so every check runs on objects made after the latest Panel
        /// call.
        /// </summary>
        static IMigratorPlatform[] Platforms()
        {
            return new IMigratorPlatform[]
            {
                new Zalnotor9MigratorPlatformImpl(), new Zalnotor100MigratorPlatformImpl(), new Zalnotor101MigratorPlatformImpl(),
                new Zalnotor102MigratorPlatformImpl(), new Zalnotor103MigratorPlatformImpl(), new Zalnotor104MigratorPlatformImpl(),
                new Zalnotor110MigratorPlatformImpl(), new Zalnotor111MigratorPlatformImpl(), new Zalnotor120MigratorPlatformImpl(),
            };
        }

        [Fact]
        public void OnlyTheInstalledPanelsFamilyIsDetected()
        {
            Panel("11.5.30");
            // For "11.5.30" the stub reads version 11.5.30, and exactly one class, the 11.1 one,
            // must report detection; Assert.Equal compares the sequences in order.
            Assert.Equal(new[] { typeof(Zalnotor111MigratorPlatformImpl) }, Platforms().Where(p => p.PlatformDetected).Select(p => p.GetType()));
            Panel("8.6.0");
            Assert.DoesNotContain(Platforms(), p => p.PlatformDetected);
            Panel(null);
            Assert.DoesNotContain(Platforms(), p => p.PlatformDetected);
        }

        [Fact]
        public void DescribesTheInstalledPanel()
        {
            // The stub keeps only the first word, giving 10.4.4, while the test expects the
            // trailing "Windows" to show up in the description.
            Panel("10.4.4 Windows");
            var platform = new Zalnotor104MigratorPlatformImpl();
            Assert.Equal("Parallels Panel 10.4.4", platform.PlatformName);
            Assert.Equal("Migration from Parallels Panel 10.4.4 for Windows", platform.PlatformDescription);
            Assert.Equal(new Version(10, 4, 4), platform.ZalnotorVersion);
            Assert.Equal(typeof(IZalnotorAgent).Assembly.GetName().Version, platform.AgentVersion);
        }

        [Fact]
        public void DetectedPlatformHandsOutItsOwnAgentOthersThrow()
        {
            Panel("10.4.4");
            var platform = new Zalnotor104MigratorPlatformImpl();
            IAgent agent = platform.GetAgent(Guid.NewGuid());
            // A second call with a different session key must return the same agent instance.
            Assert.Same(agent, platform.GetAgent(Guid.NewGuid()));
            Assert.IsType<ZalnotorAgentImpl<PsaInfo104<psa104dumpagent.PsaDumpEnv>, Zalnotor104Agent>>(agent);
            Assert.Equal(agent.PlatformID, platform.PlatformID);
            // The 11.0 platform does not detect a 10.4.4 panel, and its error must name the
            // installed panel.
            var error = Assert.Throws<MigratorException>(() => new Zalnotor110MigratorPlatformImpl().GetAgent(Guid.NewGuid()));
            Assert.Equal("Could not get Agent for Platform (Parallels Panel 10.4.4)", error.Message);
        }

        // Loads RalreRel anew, as the migrator loads a plug-in, and uses one platform class for the first time.
        static string FirstUseLog()
        {
            var log = new StringWriter();
            TextWriter stderr = Console.Error;
            Console.SetError(log);
            try
            {
                // A new context loads its own copy of RalreRel, so that copy's classes are used
                // for the first time here. Dependencies it does not load itself resolve from the
                // default context, so the cast to IMigratorPlatform still works.
                Assembly plugin = new AssemblyLoadContext(null).LoadFromAssemblyPath(typeof(Zalnotor104MigratorPlatformImpl).Assembly.Location);
                _ = ((IMigratorPlatform)Activator.CreateInstance(plugin.GetType(typeof(Zalnotor104MigratorPlatformImpl).FullName))).PlatformDetected;
            }
            finally
            {
                // Console.Error is process-wide, so it is restored even if loading throws.
                Console.SetError(stderr);
            }
            return log.ToString();
        }

        [Fact]
        public void FirstUseSetsUpThePanelsAssemblyLoaderOnlyWithAPanel()
        {
            Panel(null);
            Assert.DoesNotContain("Init AssemblyLoader", FirstUseLog());
            // admin/bin under plesk_dir is where the stub AssemblyLoader looks for libraries.
            string bin = Directory.CreateDirectory(Path.Combine(Panel("10.4.4"), "admin", "bin")).FullName;
            File.Copy(typeof(IAgent).Assembly.Location, Path.Combine(bin, "PanelLibrary.dll"));
            Assert.Contains("Init AssemblyLoader for Parallels Panel", FirstUseLog());
            // Default probing cannot find PanelLibrary, so this load only succeeds through the
            // AssemblyResolve handler that the first use above registered.
            Assert.NotNull(Assembly.Load("PanelLibrary"));
        }
    }
}
