using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>
/// Tests that change process-wide state (the UI language) or write the program's own lists beside
/// it that other tests read (installed_peds.json, MapModLibrary.json) run alone, after the rest.
/// </summary>
[CollectionDefinition(nameof(Serial), DisableParallelization = true)]
public class Serial { }
