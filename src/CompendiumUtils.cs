/*
 * Reads, extends, saves and cross-checks Compendium key-to-GUID tables. A saved compendium is
 * plain text with one "key,guid" line per pair, and LoadCompendium reads it back through SetPair
 * so that stored GUIDs are kept. UpdateCompendium instead inspects source text and picks a parser
 * from the shape of its first lines: an avatar CSV, an asset bundle manifest for avatars or cards,
 * or colon-separated reference lines. Each parser turns names into keys passed to AddKey, which
 * gives new GUIDs only to keys not already present. HasNoCollisions compares several compendiums
 * for shared keys or GUIDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RainierCompendium
{
    public static class CompendiumUtils
    {
        public static Compendium LoadCompendiumFromFile(string compendiumFile)
        {
            var c = new Compendium();
            // A missing file yields an empty compendium rather than an exception, so the caller
            // can start a new table.
            if (!File.Exists(compendiumFile))
            {
                Console.Error.WriteLine($"Could not load compendium file at '{compendiumFile}' because it does not exist.");
                return c;
            }
            return LoadCompendium(File.ReadAllText(compendiumFile));
        }

        public static Compendium LoadCompendium(string compendiumText) {
            var compendium = new Compendium();
            // Splitting on all three line endings lets text with any of these endings parse; the
            // empty string left by a trailing newline is dropped by the row check below.
            foreach (var line in compendiumText.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)) {
                var row = line.Split(',');
                // Only the first two comma fields are used. Extra columns are ignored, and rows
                // whose first field is empty are skipped.
                if (row.Length < 2 || string.IsNullOrEmpty(row[0])) {
                    // malformed row
                    continue;
                }
                // SetPair rejects a pair that conflicts with an earlier line, so for a repeated
                // key the first line wins.
                compendium.SetPair(row[0], row[1]);
            }
            return compendium;
        }

        public static Compendium UpdateCompendiumFromFile(string referenceFile, Compendium compendium)
        {
            if (!File.Exists(referenceFile))
            {
                // Returns the compendium that was passed in, unchanged.
                Console.Error.WriteLine($"No compendium file exists at '{referenceFile}'. Nothing to load, returning new compendium.");
                return compendium;
            }
            return UpdateCompendium(File.ReadAllText(referenceFile), compendium);
        }

        public static Compendium UpdateCompendium(string compendiumText, Compendium compendium) {
            var data = compendiumText.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            if (data.Length == 0) {
                return compendium;
            }

            // The checks run in this order and the first match wins; text that matches none of
            // them leaves the compendium unchanged.
            if (data[0].Split(',')[0] == "modelName") {
                ParseAvatarCSV(data, ref compendium);
                
            }
            else if (data.Length > 3 && data[2] == "AssetBundleManifest:") {
                // The sixth line (index 5) decides between avatar and card manifests; a manifest
                // with fewer than six lines is treated as a card manifest.
                if (data.Length > 5 && IsAvatarManifest(data[5])) {
                    ParseAssetBundleAvatarManifest(data, ref compendium);
                }
                else {
                    ParseAssetBundleCardManifest(data, ref compendium);
                }
            }
            else if (data[0].Split(':').Length > 1) {
                // A colon anywhere in the first line selects the reference parser, which then
                // reads every line, including the first.
                ParseReferenceCardsJson(data, ref compendium);
            }

            return compendium;
        }

        private static void ParseAvatarCSV(string[] data, ref Compendium compendium) {
            int addedCount = 0;
            int totalCount = 0;
            //"-d.tga"
            var lengthToSnip = "-d.tga".Length;
             // Starts at 1 to skip the modelName header row.
             for (int i = 1; i < data.Length; i++) {
                var row = data[i].Split(',');
                //row[0] is model name
                if (row.Length <= 1 || row[1].Length < lengthToSnip) {
                    continue;
                }
                var avatarItem = row[1];
                // Strips the 6-character "-d.tga" suffix, so "x-d.tga" becomes "x". A name shorter
                // than 6 characters was skipped above.
                var parsedAvatarItem = avatarItem.Substring(0, avatarItem.Length - lengthToSnip);
                totalCount++;
                // AddKey returns false for keys already present, so running an update again on the
                // same file adds nothing new.
                if (compendium.AddKey(parsedAvatarItem)) {
                    Console.WriteLine($"added {parsedAvatarItem}");
                    addedCount++;
                }
                else {
                    Console.WriteLine($"did not add {parsedAvatarItem}");
                }
            }
            Console.WriteLine($"added {addedCount} out of {totalCount} entries");
        }

        private static void ParseReferenceCardsJson(string[] data, ref Compendium compendium) {
            int addedCount = 0;
            int totalCount = 0;
            
            foreach (var line in data) {
                // Only the text between the first and second colon is used; anything after a
                // second colon is dropped.
                var row = line.Split(':');
                if (row.Length <= 1) {
                    // Blank lines also land here and are reported as invalid.
                    Console.Error.WriteLine($"invalid entry on line '{line}'");
                    continue;
                }
                // split lines that have multiple entries in an array
                var splitRow = row[1].Split(',');
                foreach (var item in splitRow)
                {
                    // For example, the line "cards: a, b," yields the items " a", " b" and "",
                    // which give the keys "a" and "b" and skip the trailing empty item.
                    if (string.IsNullOrWhiteSpace(item)) {
                        continue;
                    }
                    var key = item.Trim();
                    totalCount++;

                    if (compendium.AddKey(key))
                    {
                        Console.WriteLine($"added '{key}'");
                        addedCount++;
                    }
                    else {
                        Console.WriteLine($"did not add '{key}'");
                    }
                }
            }
            Console.WriteLine($"added {addedCount} out of {totalCount} entries");
        }

        private static bool IsAvatarManifest(string sixthLine) {
            var entry = sixthLine.Split(':');
            if (entry.Length < 2) {
                return false;
            }
            // The type is the part of the value before its first underscore, so "Name: hat_x"
            // gives "hat".
            var type = entry[1].Trim().Split('_')[0];
            // Any other prefix, or a sixth line without a colon, makes the caller use the card
            // parser.
            return type == "avatar" || type == "hair" || type == "hat" || type == "lower" || type == "shoes" || type == "upper";
        }

        private static void ParseAssetBundleAvatarManifest(string[] data, ref Compendium compendium) {
            int addedCount = 0;
            int totalCount = 0;
            for (int i = 4; i < data.Length; i++) {
                // The i < data.Length - 1 check keeps the read of the following line in range; the
                // item name is that line's value after its first colon.
                if (data[i].StartsWith("    Info_") && i < data.Length - 1) {
                    var entry = data[i+1].Split(':');
                    if (entry.Length >= 2) {
                        var itemName = entry[1].Trim();
                        // check if the itemName ends with a "-e", "-m", "-n", "-t", "-a", "_b" or "_c" which indicates an extra file
                        var suffix = itemName.Length < 2 ? itemName : itemName.Substring(itemName.Length - 2);
                        if (suffix == "-e" || suffix == "-m" || suffix == "-n" || suffix == "-t" || suffix == "_b" || suffix == "_c" || suffix == "-a") {
                            // this is not a file we want to index (it was already indexed)
                            Console.WriteLine($"skipping avatar item '{itemName}' because it's a component and the base is already in the compendium.");
                            continue;
                        }
                        if (suffix == "-d") {
                            // A "-d" suffix is stripped, so "x_ab-12-d" is stored as "x_ab-12",
                            // and the hyphen check below runs on the stripped name.
                            itemName = itemName.Substring(0, itemName.Length - 2);
                        }
                        if (itemName.EndsWith("_thumbs_list")){
                            Console.WriteLine($"skipping '{itemName}' because its not an avatar item");
                            continue;
                        }
                        // The last underscore-separated part must contain exactly one hyphen:
                        // "hat_ab-12" passes, while "hat_ab" and "hat_ab-1-2" are skipped.
                        var lastCodeEntry = itemName.Split('_');
                        var avatarID = lastCodeEntry[lastCodeEntry.Length - 1].Split('-');
                        if (avatarID.Length != 2) {
                            Console.WriteLine($"skpping '{itemName}' because we expected 2 code entries but got '{avatarID.Length}'");
                            continue;
                        }
                        totalCount++;
                        // Unlike the other parsers, keys already present are not logged here,
                        // though totalCount still counts them.
                        if (compendium.AddKey(itemName)) {
                            Console.WriteLine($"added '{itemName}'");
                            addedCount++;
                        }
                        
                    }
                }
            }
            Console.WriteLine($"added {addedCount} out of {totalCount} entries");
        }

        private static void ParseAssetBundleCardManifest(string[] data, ref Compendium compendium) {
            int addedCount = 0;
            int totalCount = 0;
            // Holds the middle part of the first accepted name; every later name must share it.
            var escIDReference = "";
            // Stopping one line early keeps the read of data[i + 1] in range.
            for (int i = 4; i < data.Length - 1; i++) {
                if (data[i].StartsWith("    Info_")) {
                    var entry = data[i + 1].Split(':');
                    if (entry.Length >= 2) {
                        var itemName = entry[1].Trim();
                        var parsedItem = itemName.Split('_');
                        // Names must have exactly three underscore-separated parts, such as
                        // "card_ab_01".
                        if (parsedItem.Length != 3) {
                            Console.WriteLine($"unexpected name entry '{itemName}'. Skipping entry");
                            continue;
                        }
                        if (string.IsNullOrEmpty(escIDReference)) {
                            escIDReference = parsedItem[1];
                        }
                        if (escIDReference != parsedItem[1]) {
                            // The first name with a different middle part ends the whole scan, so
                            // entries after it are ignored even if later ones match again.
                            break;
                        }
                        // The middle part is left out of the key, so "card_ab_01" becomes
                        // "card_01".
                        var key = $"{parsedItem[0]}_{parsedItem[2]}";
                        totalCount++;

                        if (compendium.AddKey(key))
                        {
                            Console.WriteLine($"added '{key}'");
                            addedCount++;
                        }
                        else {
                            Console.WriteLine($"did not add '{key}'");
                        }
                    }
                }
            }
            Console.WriteLine($"added {addedCount} out of {totalCount} entries");
        }

        public static bool SaveCompendium(string path, Compendium compendium, bool overwrite = false) {
            // An existing file is left untouched unless overwrite is true.
            if (File.Exists(path)&& !overwrite) {
                Console.Error.WriteLine($"file exists at path '{path}' and overwrite option is false. Not saving.");
                return false;
            }
            var textToWrite = new StringBuilder();
            // Writes one line per pair in the "key,guid" form that LoadCompendium reads, in the
            // dictionary's enumeration order.
            foreach (var keyToGuid in compendium._keyToGuid) {
                textToWrite.AppendLine(keyToGuid.Key + "," + keyToGuid.Value);
            }
            // When overwrite is allowed, WriteAllText replaces the file's existing contents.
            File.WriteAllText(path, textToWrite.ToString());
            Console.WriteLine($"wrote compendium file with {compendium._keyToGuid.Count} entries to path '{path}'");
            return true;
        }

        public static bool HasNoCollisions(params Compendium[] compendiums) {
            // These sets are shared across all compendiums, so a key or GUID counts as a collision
            // whenever any earlier entry already held it.
            var keys = new HashSet<string>();
            var guids = new HashSet<string>();
            int keyCollisions = 0;
            int guidCollisions = 0;
            foreach (var c in compendiums) {
                // Keys within one compendium are distinct dictionary keys, so key collisions arise
                // between compendiums. Two compendiums that both hold "hat_01" give one key
                // collision, plus a GUID collision only if they also share its GUID.
                foreach (var keyToGuid in c._keyToGuid) {
                    if (keys.Contains(keyToGuid.Key)) {
                        Console.Error.WriteLine($"Duplicate key '{keyToGuid.Key}' ");
                        keyCollisions++;
                    }
                    else {
                        keys.Add(keyToGuid.Key);
                    }
                    if (guids.Contains(keyToGuid.Value)) {
                        Console.Error.WriteLine($"Duplicate guid '{keyToGuid.Value}' ");
                        guidCollisions++;
                    }
                    else {
                        guids.Add(keyToGuid.Value);
                    }
                }
            }
            Console.WriteLine($"Report: '{keyCollisions}' duplicate keys, '{guidCollisions}' duplicate guids");
            // With no compendiums passed, both counts stay zero and the result is true.
            return guidCollisions == 0 && keyCollisions == 0;
        }
    }
}
