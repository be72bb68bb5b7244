// Plays the migrator: loads RalreRel's platforms and asks the one that detects the installed panel.
using System;
using System.Linq;
using ForeignMigratorCore;
using ZalnotorBackupMigratorCore;

// Walks every type in RalreRel's assembly, keeps concrete non-generic ones implementing
// IMigratorPlatform, builds each with its parameterless constructor and stops at the first whose
// PlatformDetected is true; LINQ is lazy, so later types are never built.
IMigratorPlatform platform = typeof(RalreRel.IZalnotorPlatform).Assembly.GetTypes()
    .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(IMigratorPlatform).IsAssignableFrom(t))
    .Select(t => (IMigratorPlatform)Activator.CreateInstance(t))
    .FirstOrDefault(p => p.PlatformDetected);
// Exit code 1 when no platform reports a detected panel.
if (platform == null)
{
    Console.WriteLine("No supported Parallels Panel was found.");
    return 1;
}
Console.WriteLine($"Name:        {platform.PlatformName}");
Console.WriteLine($"Description: {platform.PlatformDescription}");
Console.WriteLine($"Panel:       {((IZalnotorMigrationPlatform)platform).ZalnotorVersion}");
Console.WriteLine($"Agent:       {platform.AgentVersion}");
Console.WriteLine($"PlatformID:  {platform.GetAgent(Guid.NewGuid()).PlatformID}");
return 0;
