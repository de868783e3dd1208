using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Linq;
using App.Notifications;
using GTA5ModInstaller.Models;
using GTA5ModInstaller.Models.Enums;

namespace Bindings
{
    /// <summary>
    /// Gameconfig-systeem: parseert gameconfig.xml (het hart van de installatie),
    /// beheert 3.XX-submap-varianten,
    /// en maakt automatisch een backup voordat een nieuwe gameconfig wordt geïnstalleerd.
    /// </summary>
    public class GameConfigService : IGameconfigService
    {
        /// <summary>
        /// Used for both reading and writing the gameconfig entry inside update.rpf.
        /// </summary>
        private readonly IRpfArchiveSync _archiveSync;
        private readonly IBackupStore _backupStore;
        /// <summary>
        /// WriteGameconfigAsync records one item here per successful install.
        /// </summary>
        private readonly IModHistoryStore _historyStore;
        private readonly ILogger _logger;

        public GameConfigService(
            IRpfArchiveSync archiveSync,
            IBackupStore backupStore,
            IModHistoryStore historyStore,
            ILogger logger)
        {
            _archiveSync = archiveSync;
            _backupStore = backupStore;
            _historyStore = historyStore;
            _logger = logger;
        }

        // --- Lezen & Installeren ---

        /// <summary>
        /// Leest de huidige gameconfig uit het spel (mods-map of update.rpf).
        /// </summary>
        public async Task<string?> ReadGameconfigAsync(string gamePath, bool useModsFolder = true)
        {
            // Every exception from the archive read is caught and logged as a warning. Callers get
            // null for a failure, a missing entry and whitespace-only content alike, and cannot
            // tell these apart.
            try
            {
                // The label only affects the log text.
                string sourceLabel = useModsFolder ? "mods-map" : "update.rpf";
                _logger.LogInfo("Gameconfig lezen uit " + sourceLabel + "...");

                // The flag is passed on unchanged as the last argument, so the archive-sync
                // implementation decides which source is actually read.
                string content = await _archiveSync.ReadArchiveEntryTextAsync(gamePath, "update\\update.rpf", "common\\data\\gameconfig.xml", useModsFolder);
                if (!string.IsNullOrWhiteSpace(content))
                {
                    _logger.LogSuccess("Gameconfig gevonden in " + sourceLabel + ".");
                    return content;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Gameconfig lezen mislukt: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Installeert een nieuwe gameconfig; de huidige wordt eerst als backup weggeschreven.
        /// </summary>
        public async Task<bool> WriteGameconfigAsync(string gamePath, string xmlContent)
        {
            // The method reports failure through its return value rather than by throwing. The
            // empty-content ArgumentException and every later error land in the outer catch, are
            // logged as errors and return false.
            try
            {
                if (string.IsNullOrWhiteSpace(xmlContent))
                    throw new ArgumentException("Gameconfig-inhoud mag niet leeg zijn.");

                _logger.LogInfo("Gameconfig wordt geïnstalleerd...");

                // The backup is best-effort. Its own empty catch absorbs read or file errors, so a
                // failed backup never blocks the install itself.
                try
                {
                    // The read passes false for the mods-folder flag, the same value
                    // ReadGameconfigAsync uses when it labels its source update.rpf.
                    string current = await _archiveSync.ReadArchiveEntryTextAsync(gamePath, "update\\update.rpf", "common\\data\\gameconfig.xml", false);
                    // With no current content, or content that is only whitespace, no backup file
                    // is written and the install continues.
                    if (!string.IsNullOrWhiteSpace(current))
                    {
                        string backupDir = Path.Combine(gamePath, "Backups", "Gameconfigs");
                        if (!Directory.Exists(backupDir))
                            Directory.CreateDirectory(backupDir);

                        // The name uses local time down to the second. Two installs in the same
                        // second produce the same name, and File.WriteAllTextAsync replaces the
                        // earlier backup.
                        string backupFile = Path.Combine(backupDir, $"gameconfig_backup_{DateTime.Now:yyyyMMdd_HHmmss}.xml");
                        await File.WriteAllTextAsync(backupFile, current, Encoding.UTF8);
                        _logger.LogInfo("Backup van huidige gameconfig gemaakt: " + Path.GetFileName(backupFile));
                    }
                }
                catch
                {
                }

                // The write always targets update.rpf, whichever source was used for reading.
                bool written = await _archiveSync.WriteArchiveEntryTextAsync(gamePath, "update\\update.rpf", "common\\data\\gameconfig.xml", xmlContent);
                if (!written)
                {
                    // A failed write returns before the history step, so no history item is
                    // recorded for it.
                    _logger.LogError("Gameconfig schrijven naar update.rpf mislukt.", null);
                    return false;
                }

                _logger.LogSuccess("Gameconfig succesvol geïnstalleerd.");

                // The history item records a whole-file replacement rather than the individual
                // value changes. InstalledAt is in UTC, while the backup file name uses local
                // time.
                var historyItem = new ModHistoryItem
                {
                    ModName = "Gameconfig",
                    ModType = ModType.Core,
                    InstalledAt = DateTime.UtcNow,
                    XmlModifications = new List<XmlModificationEntry>
                    {
                        new XmlModificationEntry
                        {
                            TargetRpf = "update.rpf",
                            InternalPath = "common\\data\\gameconfig.xml",
                            AddedLine = "gameconfig.xml vervangen"
                        }
                    }
                };
                // If recording throws, the outer catch returns false even though the entry has
                // already been written.
                await _historyStore.RecordHistoryAsync(gamePath, historyItem);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("Gameconfig installeren mislukt: " + ex.Message, ex);
                return false;
            }
        }

        // --- Parsing & Inladen ---

        /// <summary>
        /// Parseert gameconfig XML naar een <see cref="GameconfigModel"/> met waardes.
        /// </summary>
        public GameconfigModel ParseGameconfig(string xml)
        {
            // RawXml keeps the input even when parsing fails. For blank input, the properties keep
            // GameconfigModel's own defaults, not the fallbacks passed to ExtractValue below.
            var model = new GameconfigModel { RawXml = xml };
            if (string.IsNullOrWhiteSpace(xml)) return model;

            // If XDocument.Parse throws, none of the assignments below run. The warning is logged
            // and the model returns with its default values.
            try
            {
                var doc = XDocument.Parse(xml);

                // Config-naam uitlezen
                var cfgNameNode = doc.Descendants("gameconfigname").FirstOrDefault()?.Value;
                // This takes the first gameconfigname element at any depth. A missing or blank
                // name leaves ConfigName as it was.
                if (!string.IsNullOrWhiteSpace(cfgNameNode))
                {
                    model.ConfigName = cfgNameNode.Trim();
                }

                // Each property comes from the Item with the matching name, for example
                // HandlingData from HANDLING_FILE and CHandlingDataStore from CARCOLS_FILE.
                // SerializeGameconfig and SerializeGameconfigSlot use the same pairs, so a change
                // here must be mirrored in both.
                model.HandlingData = ExtractValue(doc, "HANDLING_FILE", 4000);
                model.CHandlingDataStore = ExtractValue(doc, "CARCOLS_FILE", 4000);
                model.VehicleStreamRenderGfx = ExtractValue(doc, "VEHICLE_METADATA_FILE", 4096);
                model.CVehicleModelInfoStore = ExtractValue(doc, "VEHICLE_VARIATION_FILE", 4000);
                model.DlcVehicles = ExtractValue(doc, "VEHICLE_LAYOUTS_FILE", 2000);
                // The fallback applies when the item is missing or its value is not an integer.
                // For example, a document with no Vehicles item yields 240.
                model.Vehicles = ExtractValue(doc, "Vehicles", 240);
                model.Peds = ExtractValue(doc, "Peds", 140);
                model.PedPool = ExtractValue(doc, "PedPool", 256);
                model.DummyPool = ExtractValue(doc, "DummyPool", 50000);
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Actieve XML tijdens parsen gameconfig mislukt: " + ex.Message);
            }

            return model;
        }

        /// <summary>
        /// Zoekt een integer-waarde op naam; geeft de fallback terug als die ontbreekt.
        /// </summary>
        private static int ExtractValue(XDocument doc, string primaryEnum, int fallback)
        {
            // This searches Item elements at any depth and takes the first one whose trimmed name
            // text equals the key, ignoring case. Later duplicates are never read.
            var target = doc.Descendants("Item").FirstOrDefault(x =>
            {
                var nameNode = x.Element("name")?.Value?.Trim();
                return string.Equals(nameNode, primaryEnum, StringComparison.OrdinalIgnoreCase);
            });

            if (target != null)
            {
                // Only the value attribute of the child value element counts. For example, <value
                // value="5000" /> gives 5000. Text inside the element is ignored, and a
                // non-integer such as "5k" or a missing attribute returns the fallback.
                var valNode = target.Element("value")?.Attribute("value")?.Value;
                if (int.TryParse(valNode, out int v)) return v;
            }
            return fallback;
        }

        /// <summary>
        /// Bouwt een nieuwe gameconfig waarde uit modellen terug naar de volledige XML-structuur.
        /// </summary>
        public string SerializeGameconfig(string? currentXml, GameconfigModel model)
        {
            // The existing document is edited in place, so every other item, attribute and element
            // survives. Only the name and the nine mapped items are touched.
            try
            {
                XDocument doc;
                if (string.IsNullOrWhiteSpace(currentXml))
                {
                    // For blank input, the template is built from the model itself. The SetValue
                    // calls below then set values the template already holds.
                    doc = XDocument.Parse(SerializeGameconfigSlot(3095, model));
                }
                else
                {
                    // If the current XML cannot be parsed, control jumps to the catch, which hands
                    // the input back unchanged.
                    doc = XDocument.Parse(currentXml);
                }

                // Update descriptie naam
                var cfgNameNode = doc.Descendants("gameconfigname").FirstOrDefault();
                // Only the first gameconfigname element is updated. A document without one does
                // not get one added.
                if (cfgNameNode != null) cfgNameNode.Value = model.ConfigName;

                // Every SetValue uses the same name-to-property pairs as ParseGameconfig, so
                // parsing and then serializing an unchanged model leaves the mapped values
                // unchanged.
                SetValue(doc, "HANDLING_FILE", model.HandlingData);
                SetValue(doc, "CARCOLS_FILE", model.CHandlingDataStore);
                SetValue(doc, "VEHICLE_METADATA_FILE", model.VehicleStreamRenderGfx);
                SetValue(doc, "VEHICLE_VARIATION_FILE", model.CVehicleModelInfoStore);
                SetValue(doc, "VEHICLE_LAYOUTS_FILE", model.DlcVehicles);
                SetValue(doc, "Vehicles", model.Vehicles);
                SetValue(doc, "Peds", model.Peds);
                SetValue(doc, "PedPool", model.PedPool);
                SetValue(doc, "DummyPool", model.DummyPool);

                // XDocument.ToString omits the XML declaration, so the declaration line from the
                // template does not appear in the result.
                return doc.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogError("Reconstitueren van gameconfig mislukt: " + ex.Message, ex);
                return currentXml;
            }
        }

        /// <summary>
        /// Schrijft de waarde veilig terug naar de XML-boom; maakt de entry aan indien deze ontbreekt.
        /// </summary>
        private static void SetValue(XDocument doc, string primaryEnum, int value)
        {
            // This uses the same first-match, trimmed, case-insensitive lookup as ExtractValue, so
            // a read and a later write hit the same Item.
            var target = doc.Descendants("Item").FirstOrDefault(x =>
            {
                var nameNode = x.Element("name")?.Value?.Trim();
                return string.Equals(nameNode, primaryEnum, StringComparison.OrdinalIgnoreCase);
            });

            if (target != null)
            {
                var valElem = target.Element("value");
                if (valElem != null)
                {
                    // SetAttributeValue replaces the attribute or adds it. Any other attributes on
                    // the value element are kept.
                    valElem.SetAttributeValue("value", value.ToString());
                }
                else
                {
                    // An Item that has a name but no value element gets one appended at its end.
                    target.Add(new XElement("value", new XAttribute("value", value.ToString())));
                }
            }
            else
            {
                // Insert safely into the GameconfigList block if name is missing
                var items = doc.Descendants("GameconfigList").FirstOrDefault();
                // When the name is absent and the document has no GameconfigList element, the
                // value is not written and no error is raised.
                if (items != null)
                {
                    // The new Item goes at the end of the first GameconfigList, with the name
                    // written in the key's own casing.
                    items.Add(new XElement("Item",
                        new XElement("name", primaryEnum),
                        new XElement("value", new XAttribute("value", value.ToString()))));
                }
            }
        }

        // --- Varianten Management ---

        /// <summary>
        /// Leest de varianten in vanuit een map, een losse XML of een archief.
        /// </summary>
        public async Task<List<GameconfigVariant>> LoadVariantsAsync(string modPath)
        {
            // A blank path, a path that is neither a folder nor a file, or a file with an
            // unsupported extension all return an empty list.
            var variants = new List<GameconfigVariant>();
            if (string.IsNullOrWhiteSpace(modPath)) return variants;

            if (Directory.Exists(modPath))
            {
                // Zoek losse configuratie bestanden in de bronmap
                try
                {
                    // The scan is recursive and the pattern is a prefix match, so for example
                    // sub\gameconfig_alt.xml is found. Matches are then filtered by content.
                    var gameConfigs = Directory.GetFiles(modPath, "gameconfig*.xml", SearchOption.AllDirectories);
                    foreach (var file in gameConfigs)
                    {
                        string content = await File.ReadAllTextAsync(file, Encoding.UTF8);
                        // This is a case-insensitive substring test. A file only needs one of the
                        // three markers to count as a variant.
                        if (content.Contains("<GameconfigList>", StringComparison.OrdinalIgnoreCase) ||
                            content.Contains("GameconfigFile", StringComparison.OrdinalIgnoreCase) ||
                            content.Contains("HANDLING_FILE", StringComparison.OrdinalIgnoreCase))
                        {
                            // For a file at modPath\v1\gameconfig.xml, relFolder is "v1" and the
                            // label is "v1 (gameconfig.xml)". A nested a\b folder shows as "a/b
                            // (...)". A file at the root shows only its file name.
                            var relFolder = Path.GetDirectoryName(Path.GetRelativePath(modPath, file));
                            string displayLabel = string.IsNullOrWhiteSpace(relFolder)
                                ? Path.GetFileName(file)
                                : relFolder.Replace("\\", "/") + " (" + Path.GetFileName(file) + ")";

                            variants.Add(new GameconfigVariant
                            {
                                DisplayName = displayLabel,
                                FilePath = file,
                                RelativeFolder = relFolder ?? "Root",
                                XmlContent = content
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The catch surrounds the whole loop. One unreadable file ends the scan, but
                    // the variants added before it are kept and returned.
                    _logger.LogWarning("Map scannen op gameconfig mislukt: " + ex.Message);
                }
            }
            else if (File.Exists(modPath))
            {
                // Als een los bestand is meegegeven:
                var ext = Path.GetExtension(modPath).ToLowerInvariant();
                // The extension is lower-cased, so .XML and .Xml are treated the same as .xml.
                if (ext == ".xml")
                {
                    string content = await File.ReadAllTextAsync(modPath, Encoding.UTF8);
                    // Besides the three markers used by the folder scan, this check also accepts
                    // any content containing "name", ignoring case.
                    if (content.Contains("<GameconfigList>", StringComparison.OrdinalIgnoreCase) ||
                        content.Contains("GameconfigFile", StringComparison.OrdinalIgnoreCase) ||
                        content.Contains("HANDLING_FILE", StringComparison.OrdinalIgnoreCase) ||
                        content.Contains("name", StringComparison.OrdinalIgnoreCase))
                    {
                        variants.Add(new GameconfigVariant
                        {
                            DisplayName = Path.GetFileName(modPath),
                            FilePath = modPath,
                            RelativeFolder = "GEÏMPORTEERD XML",
                            XmlContent = content
                        });
                    }
                }
                else if (ext == ".zip" || ext == ".rar" || ext == ".7z" || ext == ".rpf")
                {
                    // Offload heavy archives read to background thread
                    return await Task.Run(() => UnpackAndListInsideArchiveAsync(modPath, variants));
                }
            }

            return variants;
        }

        /// <summary>
        /// Pakt een archief uit en verzamelt de gameconfig.xml-bestanden erin.
        /// </summary>
        private async Task<List<GameconfigVariant>> UnpackAndListInsideArchiveAsync(string archivePath, List<GameconfigVariant> variants)
        {
            // Each call gets its own temporary folder. It is not removed here, and the FilePath
            // values of the variants point into it.
            string tempDir = Path.Combine(Path.GetTempPath(), $"Nexus_Import_{Guid.NewGuid():N}");
            Directory.CreateDirectory(tempDir);

            try
            {
                _logger.LogInfo("Importeer XML scan uit archief: '" + Path.GetFileName(archivePath) + "'...");
                ArchiveExtractor.ExtractArchive(archivePath, tempDir);

                // Inside an archive, only files named exactly gameconfig.xml match, at any depth,
                // and their content is not filtered.
                var allFiles = Directory.GetFiles(tempDir, "gameconfig.xml", SearchOption.AllDirectories);
                foreach (var file in allFiles)
                {
                    // An extracted v2\gameconfig.xml is labelled "v2". A file at the archive root
                    // is labelled "Archief (root)".
                    string parentDir = Path.GetDirectoryName(Path.GetRelativePath(tempDir, file));
                    string displayLabel = string.IsNullOrWhiteSpace(parentDir)
                        ? "Archief (root)"
                        : parentDir.Replace("\\", "/");

                    string content = await File.ReadAllTextAsync(file, Encoding.UTF8);
                    variants.Add(new GameconfigVariant
                    {
                        DisplayName = displayLabel,
                        FilePath = file,
                        RelativeFolder = parentDir ?? "Root",
                        XmlContent = content
                    });
                }

                // The count is the size of the whole list passed in, which LoadVariantsAsync
                // passes in empty.
                _logger.LogSuccess($"Import in-archief geëxtraheerd: {variants.Count} configuratie variant(en) vonden.");
            }
            catch (Exception ex)
            {
                // An extraction or read failure is logged, and whatever variants were collected
                // before it are still returned.
                _logger.LogError("Archief uitpakken voor scan mislukt: " + ex.Message, ex);
            }

            return variants;
        }

        /// <summary>
        /// Genereert een template-XML met onberispelijke Rockstar GameconfigList.
        /// </summary>
        public string SerializeGameconfigSlot(int versionTarget, GameconfigModel model)
        {
            // The XML is built as text with the same nine item names and model pairs used by
            // ParseGameconfig. It nests GameconfigList inside GameconfigFile, which is where
            // SetValue later inserts missing items.
            var xmlBuilder = new StringBuilder();
            xmlBuilder.AppendLine($"<?xml version=\"1.0\"?>");
            xmlBuilder.AppendLine($"<!-- Gameconfig template voor build {versionTarget} -->");
            xmlBuilder.AppendLine("<GameconfigFile>");
            xmlBuilder.AppendLine($"  <gameconfigname>{model.ConfigName}</gameconfigname>");
            xmlBuilder.AppendLine($"  <version>{versionTarget}</version>");
            xmlBuilder.AppendLine("  <GameconfigList version=\"1\">");

            xmlBuilder.AppendLine($"    <Item><name>HANDLING_FILE</name><value value=\"{model.HandlingData}\" /></Item>");
            xmlBuilder.AppendLine($"    <Item><name>CARCOLS_FILE</name><value value=\"{model.CHandlingDataStore}\" /></Item>");
            xmlBuilder.AppendLine($"    <Item><name>VEHICLE_METADATA_FILE</name><value value=\"{model.VehicleStreamRenderGfx}\" /></Item>");
            xmlBuilder.AppendLine($"    <Item><name>VEHICLE_VARIATION_FILE</name><value value=\"{model.CVehicleModelInfoStore}\" /></Item>");
            xmlBuilder.AppendLine($"    <Item><name>VEHICLE_LAYOUTS_FILE</name><value value=\"{model.DlcVehicles}\" /></Item>");
            xmlBuilder.AppendLine($"    <Item><name>Vehicles</name><value value=\"{model.Vehicles}\" /></Item>");
            xmlBuilder.AppendLine($"    <Item><name>Peds</name><value value=\"{model.Peds}\" /></Item>");
            xmlBuilder.AppendLine($"    <Item><name>PedPool</name><value value=\"{model.PedPool}\" /></Item>");
            xmlBuilder.AppendLine($"    <Item><name>DummyPool</name><value value=\"{model.DummyPool}\" /></Item>");

            xmlBuilder.AppendLine("  </GameconfigList>");
            xmlBuilder.AppendLine("</GameconfigFile>");

            return xmlBuilder.ToString();
        }

        // --- Lokale Map Management (3.XX gameconfigs) ---
        public string? FindGameDirectory()
        {
            // Candidates are tried in order: beside the executable, three levels up, five levels
            // up, then "Gameconfigs" relative to the working directory. The first one that exists
            // and holds a gameconfig.xml at any depth is returned as a full path.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var candidates = new[]
            {
                Path.Combine(baseDir, "Gameconfigs"),
                // Check back-levels (e.g. running from bin/Debug/net8.0)
                Path.Combine(baseDir, "..", "..", "..", "Gameconfigs"),
                Path.Combine(baseDir, "..", "..", "..", "..", "..", "Gameconfigs"),
                "Gameconfigs"
            };

            // An exception while probing one candidate, such as an access error, is absorbed and
            // the next candidate is tried.
            foreach (var candidate in candidates)
            {
                try
                {
                    if (Directory.Exists(candidate) &&
                        Directory.GetFiles(candidate, "gameconfig.xml", SearchOption.AllDirectories).Length != 0)
                    {
                        return Path.GetFullPath(candidate);
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Only immediate subfolders holding gameconfig.xml directly count. FindGameDirectory
        /// accepts one at any depth, so it can succeed while this method still returns an empty
        /// list.
        /// </summary>
        public IReadOnlyList<string> GetGameconfigNames()
        {
            string? path = FindGameDirectory();
            // A missing directory is logged as a warning and yields an empty list, which
            // GetGameconfigNameForPatch turns into null.
            if (path == null || !Directory.Exists(path))
            {
                _logger.LogWarning("Geen lokale 'Gameconfigs' installatieversies gevonden. Maak een 'Gameconfigs' map bovenin met 3.XX folders.");
                return Array.Empty<string>();
            }

            try
            {
                var folders = Directory.GetDirectories(path);
                var sorted = new List<string>();

                foreach (var f in folders)
                {
                    string folderName = Path.GetFileName(f);
                    var possibleXml = Path.Combine(f, "gameconfig.xml");
                    if (File.Exists(possibleXml))
                    {
                        sorted.Add(folderName);
                    }
                }

                // Ranking puts "Alleen versies" first (int.MaxValue), then numeric folders from
                // high to low, then any non-numeric name (-1) last. GetGameconfigNameForPatch relies on
                // this order for its fallbacks.
                return sorted.OrderByDescending(n =>
                {
                    // For folders "100", "Alleen versies", "250" and "beta", the order is "Alleen
                    // versies", "250", "100", "beta". A dotted name such as "3.50" fails
                    // int.TryParse and ranks with the non-numeric names.
                    if (string.Equals(n, "Alleen versies", StringComparison.OrdinalIgnoreCase)) return int.MaxValue;
                    if (!int.TryParse(n, out int v)) return -1;
                    return v;
                }).ToList();
            }
            catch (Exception ex)
            {
                // A scanning error is logged, and an empty list is returned instead of a partial
                // one.
                _logger.LogError("Versies submappen scannen mislukt: " + ex.Message, null);
                return Array.Empty<string>();
            }
        }

        public string? GetGameconfigNameForPatch(int installedPatch)
        {
            var folders = GetGameconfigNames();
            if (folders.Count == 0) return null;
            // For zero or negative patches, this returns "Alleen versies" by exact, case-sensitive
            // match if present, and otherwise the first folder in the ranking.
            if (installedPatch <= 0) return folders.FirstOrDefault(n => n == "Alleen versies") ?? folders.FirstOrDefault();

            string match = installedPatch.ToString();
            // An exact match is a folder named with the patch number's plain decimal text, such as
            // "250" for 250.
            var exact = folders.FirstOrDefault(n => string.Equals(n, match, StringComparison.OrdinalIgnoreCase));
            if (exact != null) return exact;

            // Only folders whose names parse as integers take part in the numeric fallbacks below.
            var stableFolders = folders.Where(n => int.TryParse(n, out _)).ToList();
            // With no numeric folders, the top-ranked name is returned.
            if (stableFolders.Count == 0) return folders.FirstOrDefault();

            // At or above the highest numeric folder, "Alleen versies" wins if present (matched
            // ignoring case here). Otherwise the highest number wins, so with folders 100 and 250,
            // patch 300 gives "250".
            if (installedPatch >= stableFolders.Select(int.Parse).Max())
            {
                if (folders.Any(n => string.Equals(n, "Alleen versies", StringComparison.OrdinalIgnoreCase)))
                    return "Alleen versies";

                return stableFolders.Select(int.Parse).Max().ToString();
            }

            // Otherwise the nearest folder by absolute difference is returned. OrderBy is stable
            // and the list is in descending order, so with 100 and 200 and patch 150, the tie goes
            // to 200.
            int best = stableFolders.Select(int.Parse).OrderBy(f => Math.Abs(f - installedPatch)).First();
            return best.ToString();
        }

        /// <summary>
        /// The folder name is joined under the found directory. The method returns null when that
        /// directory is not found or has no gameconfig.xml in that subfolder.
        /// </summary>
        public string? GetGameconfigPathForVersion(string folder)
        {
            string? path = FindGameDirectory();
            if (path == null) return null;
            string filePath = Path.Combine(path, folder, "gameconfig.xml");
            return File.Exists(filePath) ? filePath : null;
        }

        /// <summary>
        /// Leest de inhoud van de lokale gameconfig voor de opgegeven versiemap.
        /// </summary>
        public async Task<string?> ReadGameconfigForVersionAsync(string folder)
        {
            // The result is null both when the file is missing (logged as a warning) and when
            // reading fails (logged as an error).
            try
            {
                string? filePath = GetGameconfigPathForVersion(folder);
                if (filePath == null)
                {
                    _logger.LogWarning("Gameconfig niet gevonden voor versie: " + folder);
                    return null;
                }

                string content = await File.ReadAllTextAsync(filePath, Encoding.UTF8);
                _logger.LogSuccess("Gameconfig voor versie '" + folder + "' geladen.");
                return content;
            }
            catch (Exception ex)
            {
                _logger.LogError("Gameconfig voor versie '" + folder + "' lezen mislukt: " + ex.Message, ex);
                return null;
            }
        }
    }
}
