/*
 * Maps text keys to generated GUID strings and back, keeping two dictionaries as mirror images so
 * that each key has one GUID and each GUID has one key. Keys are lowercased on every write and on
 * lookup by key, while GUIDs are compared exactly. New keys get a fresh GUID from AddKey. SetPair
 * records a known pair only when neither side is already taken, and the From methods replay whole
 * dictionaries through it.
 */
using System;
using System.Collections.Generic;

namespace RainierCompendium
{
    public class Compendium
    {
        /// <summary>
        /// Reverse index of _keyToGuid; every write to one dictionary is paired with the matching
        /// write to the other.
        /// </summary>
        private Dictionary<string, string> _guidToKey = new Dictionary<string, string>();
        /// <summary>
        /// Internal so CompendiumUtils can enumerate it when saving and when checking collisions.
        /// </summary>
        internal Dictionary<string, string> _keyToGuid = new Dictionary<string, string>();
        public Compendium()
        {
        }

        public bool TryGetKey(string guid, out string key)
        {
            // Set to an empty string on a miss, since an out parameter must be assigned before
            // returning.
            key = "";
            if (!_guidToKey.ContainsKey(guid))
            {
                return false;
            }
            key = _guidToKey[guid];
            return true;
        }

        public bool TryGetGuid(string key, out string guid)
        {
            guid = "";
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            // Lowercasing matches how keys are stored, so "Hat" finds "hat"; surrounding
            // whitespace is not trimmed here, unlike in AddKey.
            var sanitizedKey = key.ToLower();
            if (!_keyToGuid.ContainsKey(sanitizedKey))
            {
                return false;
            }

            guid = _keyToGuid[sanitizedKey];
            return true;
        }

        public bool AddKey(string key)
        {
            var sanitizedKey = key.ToLower();
            var trimmedKey = sanitizedKey.Trim();
            // This only logs; the trimmed form is what gets stored, so " Hat " and "hat" are the
            // same key.
            if (sanitizedKey != trimmedKey)
            {
                Console.WriteLine($"key '{sanitizedKey}' was not trimmed, fixing.");
            }
            if (_keyToGuid.ContainsKey(trimmedKey))
            {
                // the key is already in the compendium. Don't need to
                // do anything!
                return false;
            }
            // The GUID is random, so the same key added to two separate compendiums gets different
            // GUIDs.
            var guid = Guid.NewGuid().ToString();
            _keyToGuid.Add(trimmedKey, guid);
            _guidToKey.Add(guid, trimmedKey);
            return true;
        }

        public bool SetPair(string key, string guid)
        {
            // The key is lowercased but not trimmed, so keys arriving here keep any surrounding
            // spaces.
            var sanitizedKey = key.ToLower();
            
            var foundKey = _keyToGuid.ContainsKey(sanitizedKey);
            var foundGuid = _guidToKey.ContainsKey(guid);
            if (foundKey && foundGuid)
            {
                // Setting an identical pair again changes nothing and reports success, so the same
                // data can be replayed through the From methods.
                if (_keyToGuid[sanitizedKey] == guid && _guidToKey[guid] == sanitizedKey)
                {
                    // they match, this is fine
                    return true;
                }
                 Console.Error.WriteLine($"tried to set key '{sanitizedKey}' to guid '{guid}' but " +
                        $"the key to guid dict already has a guid of '{_keyToGuid[sanitizedKey]}' for this key and " +
                        $"the guid to key dict already has a key of '{_guidToKey[guid]} for this guid'" );
                return false;
            }

            // A key already bound to another GUID, or a GUID bound to another key, is refused
            // without changing either dictionary, which keeps the mapping one-to-one.
            if (foundKey)
            {
                Console.Error.WriteLine($"tried to set key '{sanitizedKey}' to guid '{guid}' but " +
                    $"_keyToGuid already has a guid of '{_keyToGuid[sanitizedKey]}' and " +
                    $"_guidToKey has no entry for this guid");
                return false;
            }

            if (foundGuid)
            {
                Console.Error.WriteLine($"tried to set guid '{guid}' to key '{sanitizedKey}' but " +
                    $"_guidToKey already has a key of '{_guidToKey[guid]}' and " +
                    $"_keyToGuid has no entry for this key");
                return false;
            }


            _keyToGuid.Add(sanitizedKey, guid);
            _guidToKey.Add(guid, sanitizedKey);
            return true;
        }

        public Dictionary<string, string> ToClientServiceDictionary()
        {
            // Returns the dictionary itself rather than a copy, so changes made through it are not
            // mirrored in _guidToKey.
            return _keyToGuid;
        }

        public Dictionary<string, string> ToServiceClientDictionary()
        {
            return _guidToKey;
        }

        public void FromClientServiceDictionary(Dictionary<string,string> dict) {
            foreach (var pair in dict) {
                // SetPair logs and skips conflicting pairs; the remaining pairs are still added.
                SetPair(pair.Key, pair.Value);
            }
        }

        public void FromServiceClientDictionary(Dictionary<string, string> dict)
        {
            foreach (var pair in dict) {
                // The arguments are swapped because this dictionary is keyed by GUID.
                SetPair(pair.Value, pair.Key);
            }
        } 
    }
}
