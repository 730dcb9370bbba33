/*
 * Reads a static table of zone entries that ends in an all-null marker, and reshapes it for
 * callers. The shapes are a picker list keyed by a normalised UTC offset, a grouping by region, a
 * flat list of the entries and a flat list of link names. Each public method starts at index 0 of
 * time_zone_map and walks forward until it meets an entry whose cc is null. No state is kept
 * between calls, so the methods can be called in any order, and each result reflects the array as
 * it stands at that moment. Only getTimeZoneSelection transforms the data: it rewrites offsets to
 * a fixed width, splits large groups, sorts names and joins them. simple_time_zone_map is declared
 * alongside but is not read by any method shown.
 */
using System;
using System.Collections.Generic;

namespace TalvoBex
{
    /// <summary>
    /// Static lookup over time_zone_map. Every method here walks the table until it reaches the
    /// terminating entry whose cc is null, so that sentinel must stay the last element.
    /// </summary>
    public class timezoneinfo
    {
        /// <summary>
        /// Working bucket used while grouping zones for the selection list. This is a struct, so a
        /// copy taken out of the dictionary has to be written back with res[key] = tmp. The entries
        /// list is shared by reference, so additions to it are seen by every copy.
        /// </summary>
        public struct zoneinfo
        {
            /// <summary>
            /// Holds the zone names gathered for one group. A default zoneinfo has this as null, so
            /// getTimeZoneSelection assigns a new list before reading Count or adding to it. The
            /// same list object is later sorted in place while the output is built, so it ends in
            /// sorted order, not table order.
            /// </summary>
            public List<string> entries;
            /// <summary>
            /// Holds the first non-empty link seen among the zones of the group, and this becomes
            /// the value of the display entry. It stays null if every zone in the group has a null
            /// or empty link, and the returned dictionary then maps that display key to null. A
            /// group moved under a "_idx" key keeps the link it had when it was moved.
            /// </summary>
            public string link;
            /// <summary>
            /// Holds the offset exactly as the table writes it, such as "+4:30", and not the
            /// normalised "+04:30". It comes from whichever zone was added to the group last. The
            /// display text takes its offset from the dictionary key instead, so this value does
            /// not reach the returned strings.
            /// </summary>
            public string off;
        }
        /// <summary>
        /// Builds the display list for a zone picker. Each key looks like "(UTC +01:00)
        /// Bangui,Brazzaville,Douala". Each value is the link of the first zone in that group that
        /// has a non-empty link. Zones with a null or empty offset never appear. Groups are formed
        /// by normalised offset plus region.
        /// </summary>
        public static Dictionary<string, string> getTimeZoneSelection()
        {
            // Index of the current table entry. Besides driving the walk, it is written into the
            // "_idx" suffix when a full group is moved. Because each index is visited only once,
            // it gives every moved group a name that no earlier move has used.
            int idx = 0;
            // Working map from grouping key to bucket. Keys have the form "offset/region", or
            // "offset/region_idx" once a full group has been moved aside. Values are zoneinfo
            // structs stored by value, so a bucket read out of this map is a copy, and any change
            // to link or off is lost unless res[key] is assigned again.
            Dictionary<string, zoneinfo> res = new Dictionary<string, zoneinfo>();
            // Stops at the sentinel entry. Without it the index runs past the end of the array and
            // throws.
            while (time_zone_map[idx].cc != null)
            {
                // Takes a local copy of the raw offset, so the normalising steps below reassign
                // only this variable and leave the table string as it is. A later read of
                // time_zone_map[idx].offset, as in the assignment to tmp.off, still sees the
                // unnormalised form.
                string off = time_zone_map[idx].offset;
                // Entries with an empty offset are skipped entirely, so they have no key in the
                // result.
                if (String.IsNullOrEmpty(off))
                {
                    // The index has to advance before continue. Without this line the loop would
                    // test the same entry again on the next pass and never reach the end marker.
                    // The three entries for Salta, San Luis and Santarem with "" offsets, along
                    // with the others written as "", leave by this path.
                    idx++;
                    // Jumps straight to the loop test. The skipped entry creates no key in res and
                    // adds nothing to any group, so it cannot fill a group slot or supply a link.
                    continue;
                }

                // Normalises the offset to a sign, two hour digits, a colon and minutes. This
                // keeps keys with the same offset equal and gives them a fixed width. A lone
                // character gets "0" in front and ":00" after it, so "0" becomes "00:00".
                if (off.Length == 1)
                {
                    // No sign is added in this branch. A lone "5" would become "05:00", and its
                    // key would then differ from a "+05:00" key, so such zones would form a group
                    // of their own. Any non-empty offset of one character reaches this branch,
                    // whatever that character is.
                    off = String.Format("0{0}:00", off);
                }
                else if (off.Length == 2 && off.StartsWith("+"))
                {
                    // A single-digit hour with a sign, for example "+1" becomes "+01:00" and "-0"
                    // becomes "-00:00".
                    off = String.Format("+0{0}:00", off[1]);
                }
                else if (off.Length == 2 && off.StartsWith("-"))
                {
                    // The sign is copied from the input, not recomputed. "-4" becomes "-04:00" and
                    // "-0" becomes "-00:00". A "+0" would give "+00:00", which is a different key
                    // string from "-00:00", so the two forms of zero would build separate groups
                    // and separate display lines.
                    off = String.Format("-0{0}:00", off[1]);
                }
                else if (off.Length == 3 && off.StartsWith("+"))
                {
                    // A two-digit hour with a sign, for example "+10" becomes "+10:00" and "-11"
                    // becomes "-11:00".
                    off = String.Format("+{0}:00", off.Substring(1, 2));
                }
                else if (off.Length == 3 && off.StartsWith("-"))
                {
                    // Substring(1, 2) takes exactly the two digits after the sign, so "-10"
                    // becomes "-10:00". Strings of length 4, or of length 6 and longer, match none
                    // of the branches and keep their raw form. That is how "+10:30" and "+13:45"
                    // arrive at the key already six characters wide.
                    off = String.Format("-{0}:00", off.Substring(1, 2));
                }
                else if (off.Length == 5)
                {
                    // A single-digit hour with minutes only needs a zero after the sign, so
                    // "+4:30" becomes "+04:30". Six-character forms such as "+10:30" or "+13:45"
                    // match no branch and pass through as they are.
                    off = off.Insert(1, "0");
                }

                // The grouping key is the offset and the region. Zones with equal offsets in
                // different regions form separate groups.
                string key = String.Format("{0}/{1}", off, time_zone_map[idx].region);
                // One variable serves both lookups below. TryGetValue always writes to its out
                // argument, so on a hit tmp becomes a copy of the stored bucket, and on a miss it
                // is reset to all nulls. No stale value can carry over from the previous table
                // entry.
                zoneinfo tmp;
                // On a miss, TryGetValue leaves tmp at its default, with entries, link and off all
                // null. The list therefore has to be created before Count is read.
                if (!res.TryGetValue(key, out tmp))
                    tmp.entries = new List<string>();
                // A group holds at most six zones. When a seventh arrives, the full group is moved
                // under "key_idx", where idx is the index of the current zone. For example,
                // "-04:00/America" might become "-04:00/America_161". The original key is then
                // free, so the lookup below starts a new group for this zone.
                if (tmp.entries.Count >= 6)
                { // no more room, change the name of the key
                    // The bucket removed here is still held in tmp, so its list and link survive
                    // the move. Taking the old key out is what makes the second TryGetValue below
                    // miss, so the incoming zone starts a fresh group under the plain key. For
                    // example, if six "+1" zones of one region are already grouped and the seventh
                    // sits at index 12, the six move to "+01:00/<region>_12", and the seventh
                    // becomes the first member of a new "+01:00/<region>" group.
                    res.Remove(key);
                    // Dictionary.Add throws ArgumentException if the key already exists. Here the
                    // suffix is the current idx, and each index occurs once per call, so a second
                    // split of the same offset and region, say at index 20, produces "_20" and not
                    // a clash with "_12". The moved bucket is not touched again, so it stays at
                    // six entries.
                    res.Add(String.Format("{0}_{1}", key, idx), tmp);
                }
                // After the move above this misses and starts an empty list. Otherwise it fetches
                // the same group again.
                if (!res.TryGetValue(key, out tmp))
                    tmp.entries = new List<string>();
                // Adds the zone field of the current entry to whichever bucket tmp now holds. That
                // is either the bucket just fetched or a new one after a miss or a move. If the
                // table lists the same zone twice under the same offset and region, the name
                // appears twice in the joined text.
                tmp.entries.Add(time_zone_map[idx].zone);
                // The raw, unnormalised offset from the table is stored here. It is overwritten by
                // each zone added to the group.
                tmp.off = time_zone_map[idx].offset;
                // Only the first non-empty link in a group is kept. This becomes the value
                // returned for the whole group.
                if (String.IsNullOrEmpty( tmp.link )) 
                    tmp.link = time_zone_map[idx].link;
                // Writes the struct copy back under the plain key. For a new group this is the
                // only insertion into res, and for an existing group it is what keeps the updated
                // link and off. The indexer replaces the old value instead of throwing, which the
                // Add call above would do for an existing key.
                res[key] = tmp;
                // Advances to the next table entry once the current zone is stored. This path and
                // the skip path are the only two ways through the loop body, and both increment
                // idx exactly once.
                idx++;
            }
            // Make the real out
            Dictionary<string, string> ret = new Dictionary<string, string>();
            // Enumeration order of a Dictionary is not specified, so callers should not rely on
            // the order of the returned entries.
            foreach ( KeyValuePair<string,zoneinfo> kvp in res )
            {
                // Copies the bucket out of the pair. Since the entries field refers to a list
                // object, the copy and the bucket still in res share one list, and sorting it
                // through l also changes what res holds.
                zoneinfo zi = kvp.Value;
                // Local alias for the group's zone names. Every bucket reaching this loop had its
                // list created and at least one name added before being stored, so l is never null
                // or empty here.
                List<string> l = zi.entries;
                // ArrayList.Adapter wraps the list without copying it, so this sorts the zone
                // names of the group in place, in default string order.
                System.Collections.ArrayList.Adapter(l).Sort();
                // Accumulator for the comma-separated names. It starts empty so the first name is
                // appended with no separator in front of it.
                string zones = "";
                // Joins the names with "," and no spaces. The zones value starts empty, which
                // keeps a leading comma off the first name.
                foreach( string z in l ) {
                    // The test is on the text built so far, not on the position in the list. A
                    // null or empty first name leaves zones empty, so the next name is also
                    // written without a leading comma. A null z adds nothing to the string.
                    if ( ! String.IsNullOrEmpty(zones) )
                        zones += ",";
                    // Each += creates a new string. Because a group holds at most six names, at
                    // most six such concatenations happen per display line. For example, the
                    // sorted names Bangui, Douala and Luanda give "Bangui,Douala,Luanda".
                    zones += z;
                }
                // Split('/') keeps only the normalised offset, so a renamed "_idx" suffix never
                // reaches the display key. Two groups with the same offset and the same sorted
                // names would produce the same display key, and the later one would overwrite the
                // earlier.
                ret[String.Format("(UTC {0}) {1}", kvp.Key.Split('/')[0], zones)] = zi.link;
            }
            // Returns a new dictionary on every call. Each key is "(UTC " plus the normalised
            // offset plus ") " plus the joined names, and each value is the group's link, which
            // can be null. No key includes the region, so groups from different regions are told
            // apart only by their names.
            return ret;
        }
        /// <summary>
        /// Groups every table entry by its region name, keeping table order inside each list.
        /// Unlike getTimeZoneSelection, entries with an empty offset are included.
        /// </summary>
        public static Dictionary<string, List<ZoneInfo>> getTimeZoneSelection2()
        {
            // Result map from region to the entries in that region. Dictionary does not accept a
            // null key, so a non-sentinel entry with a null region would make TryGetValue throw
            // ArgumentNullException and end the call.
            Dictionary<string, List<ZoneInfo>> ret = new Dictionary<string, List<ZoneInfo>>();
            // Table index for the walk. Unlike getTimeZoneSelection, nothing here ever skips an
            // entry, so every element before the end marker is visited once, in order.
            int idx = 0;
            // The test is on cc alone. The walk ends at the first entry with a null cc, even if
            // that entry is not the last element, and anything after such an entry is never
            // grouped.
            while(time_zone_map[idx].cc != null){
                // Receives the region's existing list on a hit. On a miss TryGetValue sets it to
                // null, and the block below replaces that null before any Add.
                List<ZoneInfo> list;
                // The list is created and stored on first sight of a region. Because List is a
                // reference type, later additions through list are visible in ret without writing
                // it back.
                if (!ret.TryGetValue(time_zone_map[idx].region, out list))
                {
                    // A fresh list is made only the first time a region appears. For example, the
                    // first "Africa" entry at index 0 creates the Africa list, and every later
                    // Africa entry reuses it.
                    list = new List<ZoneInfo>();
                    // Stored before the first Add. The dictionary holds a reference to this same
                    // list, so entries added through list afterwards show up in ret with no
                    // further write.
                    ret[time_zone_map[idx].region] = list;
                }
                // Appends the table entry to its region's list. Since the walk runs in table
                // order, each list keeps the relative table order of its region's entries,
                // including entries with an empty offset.
                list.Add( time_zone_map[idx] );
                // Moves to the next entry. Without this increment the loop would add the same
                // entry to its region list forever.
                idx++;
            };
            // Returns the region map. Regions become keys exactly as written, so region strings
            // that differ only in case would give separate keys under the default string comparer.
            return ret;
        }

        /// <summary>
        /// Returns every table entry in table order, not including the sentinel. Each call builds a
        /// new list, but the ZoneInfo elements are the ones from time_zone_map.
        /// </summary>
        public static List<ZoneInfo> getTimeZones()
        {
            // New list for this call only, so a caller can add to it or remove from it without
            // changing the table's length or order.
            List<ZoneInfo> ret = new List<ZoneInfo>();
            // Start of the table walk, with no offset or region filter applied.
            int idx=0;
            // Stops at the first null cc. The count of the result therefore equals the number of
            // entries before that marker, not time_zone_map.Length, which also counts the marker
            // itself.
            while(time_zone_map[idx].cc!=null){
                // Entries with an empty offset are included, as are entries that
                // getTimeZoneSelection would skip, so this list can be longer than the number of
                // zone names shown in the picker.
                ret.Add( time_zone_map[idx] );
                // Advances one entry per pass. Each table element is added once, in its table
                // position.
                idx++;
            }
            // The returned list is ordered by table position, so callers who need any other order
            // must sort it themselves.
            return ret;
        }

        /// <summary>
        /// Returns the link field of every table entry in table order. A name appears more than
        /// once if the table lists it more than once.
        /// </summary>
        public static List<string> getLinuxTimeZoneNames()
        {
            // New list of link strings for this call.
            List<string> ret = new List<string>();
            // Start of the walk over time_zone_map. simple_time_zone_map is not consulted, so its
            // links never appear here.
            int idx=0;
            // Same end test as the other walks: the first entry with a null cc ends the list, and
            // that entry's own link is not added.
            while(time_zone_map[idx].cc!=null){
                // Adds the link unchanged, with no trimming and no check for null or empty. An
                // entry with a null link contributes a null element, and the list length always
                // matches the number of entries walked.
                ret.Add( time_zone_map[idx].link );
                // Advances to the next entry.
                idx++;
            }
            // Returns the links in table order, one per entry, with no removal of repeats.
            return ret;
        }
        /// <summary>
        /// The full zone table. The fields are country code, offset, region, city and link, with an
        /// optional extra name. Offsets are strings such as "+1", "-0", "+10", "+4:30" or "", and
        /// getTimeZoneSelection depends on these forms. Some entries have an empty offset and are
        /// left out of the selection list. The array is public and mutable, so anything that
        /// replaces elements changes what every method returns. The final all-null entry is the end
        /// marker for every loop.
        /// </summary>
        public static ZoneInfo[] time_zone_map = new ZoneInfo[] {
        new ZoneInfo("AO", "+1", "Africa", "Luanda", "Africa/Luanda"),
        new ZoneInfo("BF", "-0", "Africa", "Ouagadougou", "Africa/Ouagadougou"),
        new ZoneInfo("BI", "+2", "Africa", "Bujumbura", "Africa/Bujumbura"),
        new ZoneInfo("BJ", "+1", "Africa", "Porto", "Africa/Porto-Novo"),
        new ZoneInfo("BW", "+2", "Africa", "Gaborone", "Africa/Gaborone"),
        new ZoneInfo("CD", "+1", "Africa", "Kinshasa", "Africa/Kinshasa"),
        new ZoneInfo("CD", "+2", "Africa", "Lubumbashi", "Africa/Lubumbashi"),
        new ZoneInfo("CF", "+1", "Africa", "Bangui", "Africa/Bangui"),
        new ZoneInfo("CG", "+1", "Africa", "Brazzaville", "Africa/Brazzaville"),
        new ZoneInfo("CI", "-0", "Africa", "Abidjan", "Africa/Abidjan"),
        new ZoneInfo("CM", "+1", "Africa", "Douala", "Africa/Douala"),
        new ZoneInfo("DJ", "+3", "Africa", "Djibouti", "Africa/Djibouti"),
        new ZoneInfo("DZ", "+1", "Africa", "Algiers", "Africa/Algiers"),
        new ZoneInfo("EG", "+2", "Africa", "Cairo", "Africa/Cairo", "Egypt Standard Time"),
        new ZoneInfo("EH", "-0", "Africa", "El Aaiun", "Africa/El_Aaiun", "Morocco Standard Time"),
        new ZoneInfo("ER", "+3", "Africa", "Asmara", "Africa/Asmara"),
        new ZoneInfo("ES", "+1", "Africa", "Ceuta", "Africa/Ceuta"),
        new ZoneInfo("ET", "+3", "Africa", "Addis Ababa", "Africa/Addis_Ababa", "E. Africa Standard Time"),
        new ZoneInfo("GA", "+1", "Africa", "Libreville", "Africa/Libreville"),
        new ZoneInfo("GH", "-0", "Africa", "Accra", "Africa/Accra"),
        new ZoneInfo("GM", "-0", "Africa", "Banjul", "Africa/Banjul"),
        new ZoneInfo("GN", "-0", "Africa", "Conakry", "Africa/Conakry"),
        new ZoneInfo("GQ", "+1", "Africa", "Malabo", "Africa/Malabo"),
        new ZoneInfo("GW", "-0", "Africa", "Bissau", "Africa/Bissau"),
        new ZoneInfo("KE", "+3", "Africa", "Nairobi", "Africa/Nairobi"),
        new ZoneInfo("LR", "-0", "Africa", "Monrovia", "Africa/Monrovia"),
        new ZoneInfo("LS", "+2", "Africa", "Maseru", "Africa/Maseru"),
        new ZoneInfo("LY", "+2", "Africa", "Tripoli", "Africa/Tripoli"),
        new ZoneInfo("MA", "-0", "Africa", "Casablanca", "Africa/Casablanca", "Morocco Standard Time"),
        new ZoneInfo("ML", "-0", "Africa", "Bamako", "Africa/Bamako"),
        new ZoneInfo("MR", "-0", "Africa", "Nouakchott", "Africa/Nouakchott"),
        new ZoneInfo("MW", "+2", "Africa", "Blantyre", "Africa/Blantyre"),
        new ZoneInfo("MZ", "+2", "Africa", "Maputo", "Africa/Maputo"),
        new ZoneInfo("NA", "+2", "Africa", "Windhoek", "Africa/Windhoek", "Namibia Standard Time"),
        new ZoneInfo("NE", "+1", "Africa", "Niamey", "Africa/Niamey"),
        new ZoneInfo("NG", "+1", "Africa", "Lagos", "Africa/Lagos"),
        new ZoneInfo("RW", "+2", "Africa", "Kigali", "Africa/Kigali"),
        new ZoneInfo("SD", "+3", "Africa", "Khartoum", "Africa/Khartoum"),
        new ZoneInfo("SL", "-0", "Africa", "Freetown", "Africa/Freetown"),
        new ZoneInfo("SN", "-0", "Africa", "Dakar", "Africa/Dakar"),
        new ZoneInfo("SO", "+3", "Africa", "Mogadishu", "Africa/Mogadishu"),
        new ZoneInfo("ST", "-0", "Africa", "Sao Tome", "Africa/Sao_Tome"),
        new ZoneInfo("SZ", "+2", "Africa", "Mbabane", "Africa/Mbabane"),
        new ZoneInfo("TD", "+1", "Africa", "Ndjamena", "Africa/Ndjamena"),
        new ZoneInfo("TG", "-0", "Africa", "Lome", "Africa/Lome"),
        new ZoneInfo("TN", "+1", "Africa", "Tunis", "Africa/Tunis", "W. Central Africa Standard Time"),
        new ZoneInfo("TZ", "+3", "Africa", "Dar es Salaam", "Africa/Dar_es_Salaam"),
        new ZoneInfo("UG", "+3", "Africa", "Kampala", "Africa/Kampala"),
        new ZoneInfo("ZA", "+2", "Africa", "Johannesburg", "Africa/Johannesburg", "South Africa Standard Time"),
        new ZoneInfo("ZM", "+2", "Africa", "Lusaka", "Africa/Lusaka"),
        new ZoneInfo("ZW", "+2", "Africa", "Harare", "Africa/Harare"),
        new ZoneInfo("AG", "-4", "America", "Antigua", "America/Antigua"),
        new ZoneInfo("AI", "-4", "America", "Anguilla", "America/Anguilla"),
        new ZoneInfo("AN", "-4", "America", "Curacao", "America/Curacao"),
        new ZoneInfo("AR", "-3", "America", "Buenos Aires", "America/Argentina/Buenos_Aires", "Argentina Standard Time"),
        new ZoneInfo("AR", "-3", "America", "Cordoba", "America/Argentina/Cordoba", "SA Eastern Standard Time"),
        new ZoneInfo("AR", "", "America", "Salta", "America/Argentina/Salta"),
        new ZoneInfo("AR", "-3", "America", "Jujuy", "America/Argentina/Jujuy"),
        new ZoneInfo("AR", "-3", "America", "Tucuman", "America/Argentina/Tucuman"),
        new ZoneInfo("AR", "-3", "America", "Catamarca", "America/Argentina/Catamarca"),
        new ZoneInfo("AR", "-3", "America", "La Rioja", "America/Argentina/La_Rioja"),
        new ZoneInfo("AR", "-3", "America", "San Juan", "America/Argentina/San_Juan"),
        new ZoneInfo("AR", "-3", "America", "Mendoza", "America/Argentina/Mendoza"),
        new ZoneInfo("AR", "", "America", "San Luis", "America/Argentina/San_Luis"),
        new ZoneInfo("AR", "-3", "America", "Rio Gallegos", "America/Argentina/Rio_Gallegos"),
        new ZoneInfo("AR", "-3", "America", "Ushuaia", "America/Argentina/Ushuaia", "Montevideo Standard Time"),
        new ZoneInfo("AW", "-4", "America", "Aruba", "America/Aruba"),
        new ZoneInfo("BB", "-4", "America", "Barbados", "America/Barbados"),
        new ZoneInfo("BL", "-4", "America", "St Barthelemy", "America/St_Barthelemy"),
        new ZoneInfo("BO", "-4", "America", "La Paz", "America/La_Paz"),
        new ZoneInfo("BR", "-2", "America", "Noronha", "America/Noronha"),
        new ZoneInfo("BR", "-3", "America", "Belem", "America/Belem"),
        new ZoneInfo("BR", "-3", "America", "Fortaleza", "America/Fortaleza"),
        new ZoneInfo("BR", "-3", "America", "Recife", "America/Recife"),
        new ZoneInfo("BR", "-3", "America", "Araguaina", "America/Araguaina"),
        new ZoneInfo("BR", "-3", "America", "Maceio", "America/Maceio"),
        new ZoneInfo("BR", "-3", "America", "Bahia", "America/Bahia"),
        new ZoneInfo("BR", "-3", "America", "Sao Paulo", "America/Sao_Paulo", "Mid-Atlantic Standard Time"),
        new ZoneInfo("BR", "-4", "America", "Campo Grande", "America/Campo_Grande"),
        new ZoneInfo("BR", "-4", "America", "Cuiaba", "America/Cuiaba"),
        new ZoneInfo("BR", "", "America", "Santarem", "America/Santarem"),
        new ZoneInfo("BR", "-4", "America", "Porto Velho", "America/Porto_Velho"),
        new ZoneInfo("BR", "-4", "America", "Boa Vista", "America/Boa_Vista"),
        new ZoneInfo("BR", "-4", "America", "Manaus", "America/Manaus"),
        new ZoneInfo("BR", "-5", "America", "Eirunepe", "America/Eirunepe"),
        new ZoneInfo("BR", "-5", "America", "Rio Branco", "America/Rio_Branco"),
        new ZoneInfo("BS", "-4", "America", "Nassau", "America/Nassau"),
        new ZoneInfo("BZ", "-6", "America", "Belize", "America/Belize"),
        new ZoneInfo("CA", "-2", "America", "St Johns", "America/St_Johns"),
        new ZoneInfo("CA", "-3", "America", "Halifax", "America/Halifax"),
        new ZoneInfo("CA", "-3", "America", "Glace Bay", "America/Glace_Bay"),
        new ZoneInfo("CA", "-3", "America", "Moncton", "America/Moncton"),
        new ZoneInfo("CA", "-3", "America", "Goose Bay", "America/Goose_Bay"),
        new ZoneInfo("CA", "-4", "America", "Blanc", "America/Blanc-Sablon"),
        new ZoneInfo("CA", "-4", "America", "Montreal", "America/Montreal"),
        new ZoneInfo("CA", "-4", "America", "Toronto", "America/Toronto", "Atlantic Standard Time"),
        new ZoneInfo("CA", "-4", "America", "Nipigon", "America/Nipigon"),
        new ZoneInfo("CA", "-4", "America", "Thunder Bay", "America/Thunder_Bay"),
        new ZoneInfo("CA", "-4", "America", "Iqaluit", "America/Iqaluit"),
        new ZoneInfo("CA", "-4", "America", "Pangnirtung", "America/Pangnirtung"),
        new ZoneInfo("CA", "-5", "America", "Resolute", "America/Resolute"),
        new ZoneInfo("CA", "-5", "America", "Atikokan", "America/Atikokan"),
        new ZoneInfo("CA", "-5", "America", "Rankin Inlet", "America/Rankin_Inlet"),
        new ZoneInfo("CA", "-5", "America", "Winnipeg", "America/Winnipeg"),
        new ZoneInfo("CA", "-5", "America", "Rainy River", "America/Rainy_River"),
        new ZoneInfo("CA", "-6", "America", "Regina", "America/Regina"),
        new ZoneInfo("CA", "-6", "America", "Swift Current", "America/Swift_Current"),
        new ZoneInfo("CA", "-6", "America", "Edmonton", "America/Edmonton", "Canada Central Standard Time"),
        new ZoneInfo("CA", "-6", "America", "Cambridge Bay", "America/Cambridge_Bay"),
        new ZoneInfo("CA", "-6", "America", "Yellowknife", "America/Yellowknife"),
        new ZoneInfo("CA", "-6", "America", "Inuvik", "America/Inuvik"),
        new ZoneInfo("CA", "-7", "America", "Dawson Creek", "America/Dawson_Creek"),
        new ZoneInfo("CA", "-7", "America", "Vancouver", "America/Vancouver"),
        new ZoneInfo("CA", "-7", "America", "Whitehorse", "America/Whitehorse"),
        new ZoneInfo("CA", "-7", "America", "Dawson", "America/Dawson"),
        new ZoneInfo("CL", "-3", "America", "Santiago", "America/Santiago"),
        new ZoneInfo("CO", "-5", "America", "Bogota", "America/Bogota"),
        new ZoneInfo("CR", "-6", "America", "Costa Rica", "America/Costa_Rica"),
        new ZoneInfo("CU", "-4", "America", "Havana", "America/Havana"),
        new ZoneInfo("DM", "-4", "America", "Dominica", "America/Dominica"),
        new ZoneInfo("DO", "-4", "America", "Santo Domingo", "America/Santo_Domingo"),
        new ZoneInfo("EC", "-5", "America", "Guayaquil", "America/Guayaquil"),
        new ZoneInfo("GD", "-4", "America", "Grenada", "America/Grenada"),
        new ZoneInfo("GF", "-3", "America", "Cayenne", "America/Cayenne"),
        new ZoneInfo("GL", "-3", "America", "Godthab", "America/Godthab"),
        new ZoneInfo("GL", "-0", "America", "Danmarkshavn", "America/Danmarkshavn"),
        new ZoneInfo("GL", "-1", "America", "Scoresbysund", "America/Scoresbysund"),
        new ZoneInfo("GL", "-3", "America", "Thule", "America/Thule"),
        new ZoneInfo("GP", "-4", "America", "Guadeloupe", "America/Guadeloupe"),
        new ZoneInfo("GT", "-6", "America", "Guatemala", "America/Guatemala", "SA Western Standard Time"),
        new ZoneInfo("GY", "-4", "America", "Guyana", "America/Guyana"),
        new ZoneInfo("HN", "-6", "America", "Tegucigalpa", "America/Tegucigalpa"),
        new ZoneInfo("HT", "-5", "America", "Port-au-Prince", "America/Port-au-Prince"),
        new ZoneInfo("JM", "-5", "America", "Jamaica", "America/Jamaica", "US Eastern Standard Time"),
        new ZoneInfo("KN", "-4", "America", "St Kitts", "America/St_Kitts"),
        new ZoneInfo("KY", "-5", "America", "Cayman", "America/Cayman"),
        new ZoneInfo("LC", "-4", "America", "St Lucia", "America/St_Lucia"),
        new ZoneInfo("MF", "-4", "America", "Marigot", "America/Marigot"),
        new ZoneInfo("MQ", "-4", "America", "Martinique", "America/Martinique"),
        new ZoneInfo("MS", "-4", "America", "Montserrat", "America/Montserrat"),
        new ZoneInfo("MX", "-6", "America", "Mexico City", "America/Mexico_City", "Central Standard Time (Mexico)"),
        new ZoneInfo("MX", "-6", "America", "Cancun", "America/Cancun", "Central America Standard Time"),
        new ZoneInfo("MX", "-6", "America", "Merida", "America/Merida", "Pacific SA Standard Time"),
        new ZoneInfo("MX", "-6", "America", "Monterrey", "America/Monterrey"),
        new ZoneInfo("MX", "-7", "America", "Mazatlan", "America/Mazatlan"),
        new ZoneInfo("MX", "-7", "America", "Chihuahua", "America/Chihuahua", "Mountain Standard Time (Mexico)"),
        new ZoneInfo("MX", "-7", "America", "Hermosillo", "America/Hermosillo"),
        new ZoneInfo("MX", "-8", "America", "Tijuana", "America/Tijuana", "Pacific Standard Time (Mexico)"),
        new ZoneInfo("NI", "-6", "America", "Managua", "America/Managua"),
        new ZoneInfo("PA", "-5", "America", "Panama", "America/Panama", "Eastern Standard Time"),
        new ZoneInfo("PE", "-5", "America", "Lima", "America/Lima", "SA Pacific Standard Time"),
        new ZoneInfo("PM", "-2", "America", "Miquelon", "America/Miquelon"),
        new ZoneInfo("PR", "-4", "America", "Puerto Rico", "America/Puerto_Rico"),
        new ZoneInfo("PY", "-4", "America", "Asuncion", "America/Asuncion"),
        new ZoneInfo("SR", "-3", "America", "Paramaribo", "America/Paramaribo"),
        new ZoneInfo("SV", "-6", "America", "El Salvador", "America/El_Salvador"),
        new ZoneInfo("TC", "-4", "America", "Grand Turk", "America/Grand_Turk"),
        new ZoneInfo("TT", "-4", "America", "Port of Spain", "America/Port_of_Spain"),
        new ZoneInfo("US", "-4", "America", "New York", "America/New_York"),
        new ZoneInfo("US", "-4", "America", "Detroit", "America/Detroit"),
        new ZoneInfo("US", "-4", "America", "Louisville", "America/Kentucky/Louisville"),
        new ZoneInfo("US", "-4", "America", "Monticello", "America/Kentucky/Monticello"),
        new ZoneInfo("US", "-4", "America", "Indianapolis", "America/Indiana/Indianapolis"),
        new ZoneInfo("US", "-4", "America", "Vincennes", "America/Indiana/Vincennes"),
        new ZoneInfo("US", "-4", "America", "Winamac", "America/Indiana/Winamac"),
        new ZoneInfo("US", "-4", "America", "Marengo", "America/Indiana/Marengo"),
        new ZoneInfo("US", "-4", "America", "Petersburg", "America/Indiana/Petersburg"),
        new ZoneInfo("US", "-4", "America", "Vevay", "America/Indiana/Vevay"),
        new ZoneInfo("US", "-5", "America", "Chicago", "America/Chicago", "Eastern Standard Time"),
        new ZoneInfo("US", "-5", "America", "Tell City", "America/Indiana/Tell_City"),
        new ZoneInfo("US", "-5", "America", "Knox", "America/Indiana/Knox"),
        new ZoneInfo("US", "-5", "America", "Menominee", "America/Menominee"),
        new ZoneInfo("US", "-5", "America", "Center", "America/North_Dakota/Center", "US Eastern Standard Time"),
        new ZoneInfo("US", "-5", "America", "New Salem", "America/North_Dakota/New_Salem"),
        new ZoneInfo("US", "-6", "America", "Denver", "America/Denver", "Central Standard Time"),
        new ZoneInfo("US", "-6", "America", "Boise", "America/Boise", "Central America Standard Time"),
        new ZoneInfo("US", "-6", "America", "Shiprock", "America/Shiprock"),
        new ZoneInfo("US", "-7", "America", "Phoenix", "America/Phoenix", "US Mountain Standard Time"),
        new ZoneInfo("US", "-7", "America", "Los Angeles", "America/Los_Angeles", "Mountain Standard Time"),
        new ZoneInfo("US", "-8", "America", "Anchorage", "America/Anchorage", "Pacific Standard Time"),
        new ZoneInfo("US", "-8", "America", "Juneau", "America/Juneau"),
        new ZoneInfo("US", "-8", "America", "Yakutat", "America/Yakutat"),
        new ZoneInfo("US", "-8", "America", "Nome", "America/Nome"),
        new ZoneInfo("US", "-9", "America", "Adak", "America/Adak", "Alaskan Standard Time"),
        new ZoneInfo("UY", "-3", "America", "Montevideo", "America/Montevideo", "Montevideo Standard Time"),
        new ZoneInfo("VC", "-4", "America", "St Vincent", "America/St_Vincent"),
        new ZoneInfo("VE", "-4", "America", "Caracas", "America/Caracas"),
        new ZoneInfo("VG", "-4", "America", "Tortola", "America/Tortola"),
        new ZoneInfo("VI", "-4", "America", "St Thomas", "America/St_Thomas"),
        new ZoneInfo("AQ", "+13", "Antarctica", "McMurdo", "Antarctica/McMurdo"),
        new ZoneInfo("AQ", "+13", "Antarctica", "South Pole", "Antarctica/South_Pole", "Tonga Standard Time"),
        new ZoneInfo("AQ", "-3", "Antarctica", "Rothera", "Antarctica/Rothera", "Greenland Standard Time"),
        new ZoneInfo("AQ", "-4", "Antarctica", "Palmer", "Antarctica/Palmer", "Paraguay Standard Time"),
        new ZoneInfo("AQ", "+6", "Antarctica", "Mawson", "Antarctica/Mawson"),
        new ZoneInfo("AQ", "+7", "Antarctica", "Davis", "Antarctica/Davis"),
        new ZoneInfo("AQ", "+8", "Antarctica", "Casey", "Antarctica/Casey"),
        new ZoneInfo("AQ", "+6", "Antarctica", "Vostok", "Antarctica/Vostok"),
        new ZoneInfo("AQ", "+10", "Antarctica", "DumontDUrville", "Antarctica/DumontDUrville"),
        new ZoneInfo("AQ", "+3", "Antarctica", "Syowa", "Antarctica/Syowa"),
        new ZoneInfo("SJ", "+1", "Arctic", "Longyearbyen", "Arctic/Longyearbyen"),
        new ZoneInfo("AE", "+4", "Asia", "Dubai", "Asia/Dubai", "Arabian Standard Time"),
        new ZoneInfo("AF", "+4:30", "Asia", "Kabul", "Asia/Kabul", "Afghanistan Standard Time"),
        new ZoneInfo("AM", "+4", "Asia", "Yerevan", "Asia/Yerevan", "Azerbaijan Standard Time"),
        new ZoneInfo("AZ", "+4", "Asia", "Baku", "Asia/Baku"),
        new ZoneInfo("BD", "+6", "Asia", "Dhaka", "Asia/Dhaka", "Central Asia Standard Time"),
        new ZoneInfo("BH", "+3", "Asia", "Bahrain", "Asia/Bahrain"),
        new ZoneInfo("BN", "+8", "Asia", "Brunei", "Asia/Brunei"),
        new ZoneInfo("BT", "+6", "Asia", "Thimphu", "Asia/Thimphu"),
        new ZoneInfo("CN", "+8", "Asia", "Shanghai", "Asia/Shanghai"),
        new ZoneInfo("CN", "+8", "Asia", "Harbin", "Asia/Harbin"),
        new ZoneInfo("CN", "+8", "Asia", "Chongqing", "Asia/Chongqing"),
        new ZoneInfo("CN", "+8", "Asia", "Urumqi", "Asia/Urumqi"),
        new ZoneInfo("CN", "+8", "Asia", "Kashgar", "Asia/Kashgar"),
        new ZoneInfo("CY", "+2", "Asia", "Nicosia", "Asia/Nicosia", "Middle East Standard Time"),
        new ZoneInfo("GE", "+4", "Asia", "Tbilisi", "Asia/Tbilisi", "Georgian Standard Time"),
        new ZoneInfo("HK", "+8", "Asia", "Hong Kong", "Asia/Hong_Kong", "China Standard Time"),
        new ZoneInfo("ID", "+7", "Asia", "Jakarta", "Asia/Jakarta", "SE Asia Standard Time"),
        new ZoneInfo("ID", "+7", "Asia", "Pontianak", "Asia/Pontianak"),
        new ZoneInfo("ID", "+8", "Asia", "Makassar", "Asia/Makassar"),
        new ZoneInfo("ID", "+9", "Asia", "Jayapura", "Asia/Jayapura"),
        new ZoneInfo("IL", "+3", "Asia", "Jerusalem", "Asia/Jerusalem", "Israel Standard Time"),
        new ZoneInfo("IN", "", "Asia", "Kolkata", "Asia/Kolkata"),
        new ZoneInfo("IQ", "+3", "Asia", "Baghdad", "Asia/Baghdad"),
        new ZoneInfo("IR", "+4:30", "Asia", "Tehran", "Asia/Tehran", "Afghanistan Standard Time"),
        new ZoneInfo("JO", "+3", "Asia", "Amman", "Asia/Amman"),
        new ZoneInfo("JP", "+9", "Asia", "Tokyo", "Asia/Tokyo", "Tokyo Standard Time"),
        new ZoneInfo("KG", "+6", "Asia", "Bishkek", "Asia/Bishkek"),
        new ZoneInfo("KH", "+7", "Asia", "Phnom Penh", "Asia/Phnom_Penh"),
        new ZoneInfo("KP", "+9", "Asia", "Pyongyang", "Asia/Pyongyang"),
        new ZoneInfo("KR", "+9", "Asia", "Seoul", "Asia/Seoul", "Korea Standard Time"),
        new ZoneInfo("KW", "+3", "Asia", "Kuwait", "Asia/Kuwait"),
        new ZoneInfo("KZ", "+6", "Asia", "Almaty", "Asia/Almaty", "N. Central Asia Standard Time"),
        new ZoneInfo("KZ", "+6", "Asia", "Qyzylorda", "Asia/Qyzylorda"),
        new ZoneInfo("KZ", "+5", "Asia", "Aqtobe", "Asia/Aqtobe"),
        new ZoneInfo("KZ", "+5", "Asia", "Aqtau", "Asia/Aqtau"),
        new ZoneInfo("KZ", "+5", "Asia", "Oral", "Asia/Oral"),
        new ZoneInfo("LA", "+7", "Asia", "Vientiane", "Asia/Vientiane"),
        new ZoneInfo("LB", "+2", "Asia", "Beirut", "Asia/Beirut", "Syria Standard Time"),
        new ZoneInfo("LK", "+5:30", "Asia", "Colombo", "Asia/Colombo", "Sri Lanka Standard Time"),
        new ZoneInfo("MM", "+6:30", "Asia", "Rangoon", "Asia/Rangoon", "Myanmar Standard Time"),
        new ZoneInfo("MN", "+8", "Asia", "Ulaanbaatar", "Asia/Ulaanbaatar", "Ulaanbaatar Standard Time"),
        new ZoneInfo("MN", "+7", "Asia", "Hovd", "Asia/Hovd"),
        new ZoneInfo("MN", "+9", "Asia", "Choibalsan", "Asia/Choibalsan"),
        new ZoneInfo("MO", "+8", "Asia", "Macau", "Asia/Macau"),
        new ZoneInfo("MY", "+8", "Asia", "Kuala Lumpur", "Asia/Kuala_Lumpur"),
        new ZoneInfo("MY", "+8", "Asia", "Kuching", "Asia/Kuching"),
        new ZoneInfo("NP", "", "Asia", "Kathmandu", "Asia/Kathmandu"),
        new ZoneInfo("OM", "+4", "Asia", "Muscat", "Asia/Muscat"),
        new ZoneInfo("PH", "+8", "Asia", "Manila", "Asia/Manila"),
        new ZoneInfo("PK", "+5", "Asia", "Karachi", "Asia/Karachi", "Pakistan Standard Time"),
        new ZoneInfo("PS", "+2", "Asia", "Gaza", "Asia/Gaza", "Jordan Standard Time"),
        new ZoneInfo("QA", "+3", "Asia", "Qatar", "Asia/Qatar"),
        new ZoneInfo("RU", "+5", "Asia", "Yekaterinburg", "Asia/Yekaterinburg", "Ekaterinburg Standard Time"),
        new ZoneInfo("RU", "+6", "Asia", "Omsk", "Asia/Omsk"),
        new ZoneInfo("RU", "+6", "Asia", "Novosibirsk", "Asia/Novosibirsk"),
        new ZoneInfo("RU", "+7", "Asia", "Krasnoyarsk", "Asia/Krasnoyarsk", "North Asia Standard Time"),
        new ZoneInfo("RU", "+8", "Asia", "Irkutsk", "Asia/Irkutsk", "North Asia East Standard Time"),
        new ZoneInfo("RU", "+9", "Asia", "Yakutsk", "Asia/Yakutsk", "Yakutsk Standard Time"),
        new ZoneInfo("RU", "+10", "Asia", "Vladivostok", "Asia/Vladivostok", "Vladivostok Standard Time"),
        new ZoneInfo("RU", "+10", "Asia", "Sakhalin", "Asia/Sakhalin"),
        new ZoneInfo("RU", "+11", "Asia", "Magadan", "Asia/Magadan", "Central Pacific Standard Time"),
        new ZoneInfo("RU", "+12", "Asia", "Kamchatka", "Asia/Kamchatka", "Kamchatka Standard Time"),
        new ZoneInfo("RU", "+12", "Asia", "Anadyr", "Asia/Anadyr", "Fiji Standard Time"),
        new ZoneInfo("SA", "+3", "Asia", "Riyadh", "Asia/Riyadh"),
        new ZoneInfo("SG", "+8", "Asia", "Singapore", "Asia/Singapore", "Singapore Standard Time"),
        new ZoneInfo("SY", "+3", "Asia", "Damascus", "Asia/Damascus"),
        new ZoneInfo("TH", "+7", "Asia", "Bangkok", "Asia/Bangkok"),
        new ZoneInfo("TJ", "+5", "Asia", "Dushanbe", "Asia/Dushanbe"),
        new ZoneInfo("TL", "+9", "Asia", "Dili", "Asia/Dili"),
        new ZoneInfo("TM", "+5", "Asia", "Ashgabat", "Asia/Ashgabat"),
        new ZoneInfo("TW", "+8", "Asia", "Taipei", "Asia/Taipei", "Taipei Standard Time"),
        new ZoneInfo("UZ", "+5", "Asia", "Samarkand", "Asia/Samarkand"),
        new ZoneInfo("UZ", "+5", "Asia", "Tashkent", "Asia/Tashkent"),
        new ZoneInfo("VN", "", "Asia", "Ho Chi Minh", "Asia/Ho_Chi_Minh"),
        new ZoneInfo("YE", "+3", "Asia", "Aden", "Asia/Aden"),
        new ZoneInfo("BM", "-3", "Atlantic", "Bermuda", "Atlantic/Bermuda", "E. South America Standard Time"),
        new ZoneInfo("CV", "-1", "Atlantic", "Cape Verde", "Atlantic/Cape_Verde", "Cape Verde Standard Time"),
        new ZoneInfo("ES", "-0", "Atlantic", "Canary", "Atlantic/Canary"),
        new ZoneInfo("FK", "-3", "Atlantic", "Stanley", "Atlantic/Stanley"),
        new ZoneInfo("FO", "-0", "Atlantic", "Faroe", "Atlantic/Faroe"),
        new ZoneInfo("GS", "-2", "Atlantic", "South Georgia", "Atlantic/South_Georgia", "Mid-Atlantic Standard Time"),
        new ZoneInfo("IS", "-0", "Atlantic", "Reykjavik", "Atlantic/Reykjavik"),
        new ZoneInfo("PT", "-0", "Atlantic", "Madeira", "Atlantic/Madeira"),
        new ZoneInfo("PT", "-1", "Atlantic", "Azores", "Atlantic/Azores", "Azores Standard Time"),
        new ZoneInfo("SH", "-0", "Atlantic", "St Helena", "Atlantic/St_Helena"),
        new ZoneInfo("AU", "+11", "Australia", "Lord Howe", "Australia/Lord_Howe"),
        new ZoneInfo("AU", "+11", "Australia", "Hobart", "Australia/Hobart"),
        new ZoneInfo("AU", "+11", "Australia", "Currie", "Australia/Currie"),
        new ZoneInfo("AU", "+11", "Australia", "Melbourne", "Australia/Melbourne", "Central Pacific Standard Time"),
        new ZoneInfo("AU", "+11", "Australia", "Sydney", "Australia/Sydney"),
        new ZoneInfo("AU", "+10:30", "Australia", "Broken Hill", "Australia/Broken_Hill"),
        new ZoneInfo("AU", "+10", "Australia", "Brisbane", "Australia/Brisbane", "E. Australia Standard Time"),
        new ZoneInfo("AU", "+10", "Australia", "Lindeman", "Australia/Lindeman", "AUS Eastern Standard Time"),
        new ZoneInfo("AU", "+10:30", "Australia", "Adelaide", "Australia/Adelaide"),
        new ZoneInfo("AU", "+9:30", "Australia", "Darwin", "Australia/Darwin", "Cen. Australia Standard Time"),
        new ZoneInfo("AU", "+8", "Australia", "Perth", "Australia/Perth", "W. Australia Standard Time"),
        new ZoneInfo("AU", "+9:45", "Australia", "Eucla", "Australia/Eucla"),
        new ZoneInfo("AD", "+1", "Europe", "Andorra", "Europe/Andorra", "Central Europe Standard Time"),
        new ZoneInfo("AL", "+1", "Europe", "Tirane", "Europe/Tirane", "Central European Standard Time"),
        new ZoneInfo("AT", "+1", "Europe", "Vienna", "Europe/Vienna", "W. Europe Standard Time"),
        new ZoneInfo("AX", "+2", "Europe", "Mariehamn", "Europe/Mariehamn", "E. Europe Standard Time"),
        new ZoneInfo("BA", "+1", "Europe", "Sarajevo", "Europe/Sarajevo", "W. Europe Standard Time"),
        new ZoneInfo("BE", "+1", "Europe", "Brussels", "Europe/Brussels", "W. Europe Standard Time"),
        new ZoneInfo("BG", "+2", "Europe", "Sofia", "Europe/Sofia", "E. Europe Standard Time"),
        new ZoneInfo("BY", "+2", "Europe", "Minsk", "Europe/Minsk", "E. Europe Standard Time"),
        new ZoneInfo("CH", "+1", "Europe", "Zurich", "Europe/Zurich", "W. Europe Standard Time"),
        new ZoneInfo("CZ", "+1", "Europe", "Prague", "Europe/Prague", "W. Europe Standard Time"),
        new ZoneInfo("DE", "+1", "Europe", "Berlin", "Europe/Berlin", "W. Europe Standard Time"),
        new ZoneInfo("DK", "+1", "Europe", "Copenhagen", "Europe/Copenhagen", "W. Europe Standard Time"),
        new ZoneInfo("EE", "+2", "Europe", "Tallinn", "Europe/Tallinn"),
        new ZoneInfo("ES", "+1", "Europe", "Madrid", "Europe/Madrid", "W. Europe Standard Time"),
        new ZoneInfo("FI", "+2", "Europe", "Helsinki", "Europe/Helsinki", "E. Europe Standard Time"),
        new ZoneInfo("FR", "+1", "Europe", "Paris", "Europe/Paris", "W. Europe Standard Time"),
        new ZoneInfo("GB", "-0", "Europe", "London", "Europe/London", "GMT Standard Time"),
        new ZoneInfo("GG", "-0", "Europe", "Guernsey", "Europe/Guernsey", "Greenwich Standard Time"),
        new ZoneInfo("GI", "+1", "Europe", "Gibraltar", "Europe/Gibraltar", "W. Europe Standard Time"),
        new ZoneInfo("GR", "+2", "Europe", "Athens", "Europe/Athens", "E. Europe Standard Time"),
        new ZoneInfo("HR", "+1", "Europe", "Zagreb", "Europe/Zagreb", "W. Europe Standard Time"),
        new ZoneInfo("HU", "+1", "Europe", "Budapest", "Europe/Budapest", "W. Europe Standard Time"),
        new ZoneInfo("IE", "-0", "Europe", "Dublin", "Europe/Dublin", "Greenwich Standard Time"),
        new ZoneInfo("IM", "-0", "Europe", "Isle of Man", "Europe/Isle_of_Man", "Greenwich Standard Time"),
        new ZoneInfo("IT", "+1", "Europe", "Rome", "Europe/Rome", "Romance Standard Time"),
        new ZoneInfo("JE", "-0", "Europe", "Jersey", "Europe/Jersey", "Greenwich Standard Time"),
        new ZoneInfo("LI", "+1", "Europe", "Vaduz", "Europe/Vaduz", "W. Europe Standard Time"),
        new ZoneInfo("LT", "+2", "Europe", "Vilnius", "Europe/Vilnius", "E. Europe Standard Time"),
        new ZoneInfo("LU", "+1", "Europe", "Luxembourg", "Europe/Luxembourg", "W. Europe Standard Time"),
        new ZoneInfo("LV", "+2", "Europe", "Riga", "Europe/Riga", "E. Europe Standard Time"),
        new ZoneInfo("MC", "+1", "Europe", "Monaco", "Europe/Monaco", "W. Europe Standard Time"),
        new ZoneInfo("MD", "+2", "Europe", "Chisinau", "Europe/Chisinau", "E. Europe Standard Time"),
        new ZoneInfo("ME", "+1", "Europe", "Podgorica", "Europe/Podgorica", "W. Europe Standard Time"),
        new ZoneInfo("MK", "+1", "Europe", "Skopje", "Europe/Skopje", "W. Europe Standard Time"),
        new ZoneInfo("MT", "+1", "Europe", "Malta", "Europe/Malta", "W. Europe Standard Time"),
        new ZoneInfo("NL", "+1", "Europe", "Amsterdam", "Europe/Amsterdam", "W. Europe Standard Time"),
        new ZoneInfo("NO", "+1", "Europe", "Oslo", "Europe/Oslo", "W. Europe Standard Time"),
        new ZoneInfo("PL", "+1", "Europe", "Warsaw", "Europe/Warsaw", "W. Europe Standard Time"),
        new ZoneInfo("PT", "-0", "Europe", "Lisbon", "Europe/Lisbon", "Greenwich Standard Time"),
        new ZoneInfo("RO", "+2", "Europe", "Bucharest", "Europe/Bucharest", "E. Europe Standard Time"),
        new ZoneInfo("RS", "+1", "Europe", "Belgrade", "Europe/Belgrade", "W. Europe Standard Time"),
        new ZoneInfo("RU", "+2", "Europe", "Kaliningrad", "Europe/Kaliningrad", "E. Europe Standard Time"),
        new ZoneInfo("RU", "+3", "Europe", "Moscow", "Europe/Moscow", "Russian Standard Time"),
        new ZoneInfo("RU", "+3", "Europe", "Volgograd", "Europe/Volgograd", "Russian Standard Time"),
        new ZoneInfo("RU", "+4", "Europe", "Samara", "Europe/Samara", "Caucasus Standard Time"),
        new ZoneInfo("SE", "+1", "Europe", "Stockholm", "Europe/Stockholm", "W. Europe Standard Time"),
        new ZoneInfo("SI", "+1", "Europe", "Ljubljana", "Europe/Ljubljana", "W. Europe Standard Time"),
        new ZoneInfo("SK", "+1", "Europe", "Bratislava", "Europe/Bratislava", "W. Europe Standard Time"),
        new ZoneInfo("SM", "+1", "Europe", "San Marino", "Europe/San_Marino", "W. Europe Standard Time"),
        new ZoneInfo("TR", "+2", "Europe", "Istanbul", "Europe/Istanbul", "E. Europe Standard Time"),
        new ZoneInfo("UA", "+2", "Europe", "Kiev", "Europe/Kiev", "E. Europe Standard Time"),
        new ZoneInfo("UA", "+2", "Europe", "Uzhgorod", "Europe/Uzhgorod", "E. Europe Standard Time"),
        new ZoneInfo("UA", "+2", "Europe", "Zaporozhye", "Europe/Zaporozhye", "E. Europe Standard Time"),
        new ZoneInfo("UA", "+2", "Europe", "Simferopol", "Europe/Simferopol", "E. Europe Standard Time"),
        new ZoneInfo("VA", "+1", "Europe", "Vatican", "Europe/Vatican", "W. Europe Standard Time"),
        new ZoneInfo("CC", "+6:30", "Indian", "Cocos", "Indian/Cocos", "Myanmar Standard Time"),
        new ZoneInfo("CX", "+7", "Indian", "Christmas", "Indian/Christmas", "SE Asia Standard Time"),
        new ZoneInfo("IO", "+6", "Indian", "Chagos", "Indian/Chagos", "Bangladesh Standard Time"),
        new ZoneInfo("KM", "+3", "Indian", "Comoro", "Indian/Comoro", "Arabic Standard Time"),
        new ZoneInfo("MG", "+3", "Indian", "Antananarivo", "Indian/Antananarivo", "Arab Standard Time"),
        new ZoneInfo("MU", "+4", "Indian", "Mauritius", "Indian/Mauritius", "Mauritius Standard Time"),
        new ZoneInfo("MV", "+5", "Indian", "Maldives", "Indian/Maldives", "West Asia Standard Time"),
        new ZoneInfo("RE", "+4", "Indian", "Reunion", "Indian/Reunion"),
        new ZoneInfo("SC", "+4", "Indian", "Mahe", "Indian/Mahe"),
        new ZoneInfo("TF", "+5", "Indian", "Kerguelen", "Indian/Kerguelen", "West Asia Standard Time"),
        new ZoneInfo("YT", "+3", "Indian", "Mayotte", "Indian/Mayotte"),
        new ZoneInfo("AS", "-11", "Pacific", "Pago Pago", "Pacific/Pago_Pago"),
        new ZoneInfo("CK", "-10", "Pacific", "Rarotonga", "Pacific/Rarotonga"),
        new ZoneInfo("CL", "-5", "Pacific", "Easter", "Pacific/Easter"),
        new ZoneInfo("EC", "-6", "Pacific", "Galapagos", "Pacific/Galapagos"),
        new ZoneInfo("FJ", "+12", "Pacific", "Fiji", "Pacific/Fiji", "Fiji Standard Time"),
        new ZoneInfo("FM", "+10", "Pacific", "Truk", "Pacific/Truk"),
        new ZoneInfo("FM", "+11", "Pacific", "Ponape", "Pacific/Ponape", "Central Pacific Standard Time"),
        new ZoneInfo("FM", "+11", "Pacific", "Kosrae", "Pacific/Kosrae", "Central Pacific Standard Time"),
        new ZoneInfo("GU", "+10", "Pacific", "Guam", "Pacific/Guam", "West Pacific Standard Time"),
        new ZoneInfo("KI", "+12", "Pacific", "Tarawa", "Pacific/Tarawa", "Fiji Standard Time"),
        new ZoneInfo("KI", "+13", "Pacific", "Enderbury", "Pacific/Enderbury", "Tonga Standard Time"),
        new ZoneInfo("KI", "+14", "Pacific", "Kiritimati", "Pacific/Kiritimati"),
        new ZoneInfo("MH", "+12", "Pacific", "Majuro", "Pacific/Majuro"),
        new ZoneInfo("MH", "+12", "Pacific", "Kwajalein", "Pacific/Kwajalein"),
        new ZoneInfo("MP", "+10", "Pacific", "Saipan", "Pacific/Saipan"),
        new ZoneInfo("NC", "+11", "Pacific", "Noumea", "Pacific/Noumea"),
        new ZoneInfo("NF", "+11:30", "Pacific", "Norfolk", "Pacific/Norfolk"),
        new ZoneInfo("NR", "+12", "Pacific", "Nauru", "Pacific/Nauru", "New Zealand Standard Time"),
        new ZoneInfo("NU", "-11", "Pacific", "Niue", "Pacific/Niue", "Samoa Standard Time"),
        new ZoneInfo("NZ", "+13", "Pacific", "Auckland", "Pacific/Auckland", "Tonga Standard Time"),
        new ZoneInfo("NZ", "+13:45", "Pacific", "Chatham", "Pacific/Chatham"),
        new ZoneInfo("PF", "-10", "Pacific", "Tahiti", "Pacific/Tahiti", "Hawaiian Standard Time"),
        new ZoneInfo("PF", "-9", "Pacific", "Marquesas", "Pacific/Marquesas", "Alaskan Standard Time"),
        new ZoneInfo("PF", "-9", "Pacific", "Gambier", "Pacific/Gambier", "Alaskan Standard Time"),
        new ZoneInfo("PG", "+10", "Pacific", "Port Moresby", "Pacific/Port_Moresby"),
        new ZoneInfo("PN", "-8", "Pacific", "Pitcairn", "Pacific/Pitcairn", "Pacific Standard Time"),
        new ZoneInfo("PW", "+9", "Pacific", "Palau", "Pacific/Palau"),
        new ZoneInfo("SB", "+11", "Pacific", "Guadalcanal", "Pacific/Guadalcanal"),
        new ZoneInfo("TK", "-10", "Pacific", "Fakaofo", "Pacific/Fakaofo", "Hawaiian Standard Time"),
        new ZoneInfo("TO", "+13", "Pacific", "Tongatapu", "Pacific/Tongatapu", "Tonga Standard Time"),
        new ZoneInfo("TV", "+12", "Pacific", "Funafuti", "Pacific/Funafuti"),
        new ZoneInfo("UM", "-10", "Pacific", "Johnston", "Pacific/Johnston", "Hawaiian Standard Time"),
        new ZoneInfo("UM", "-11", "Pacific", "Midway", "Pacific/Midway", "Samoa Standard Time"),
        new ZoneInfo("UM", "+12", "Pacific", "Wake", "Pacific/Wake"),
        new ZoneInfo("US", "-10", "Pacific", "Honolulu", "Pacific/Honolulu", "Hawaiian Standard Time"),
        new ZoneInfo("VU", "+11", "Pacific", "Efate", "Pacific/Efate"),
        new ZoneInfo("WF", "+12", "Pacific", "Wallis", "Pacific/Wallis"),
        new ZoneInfo("WS", "-11", "Pacific", "Apia", "Pacific/Apia", "Samoa Standard Time"),
        new ZoneInfo(null, null, null, null, null) };
        /// <summary>
        /// A shorter table that uses the same layout and the same null end marker. Offsets here are
        /// written "+0" instead of "-0". Some entries carry a different extra name than the same
        /// city in time_zone_map, for example Tehran and Berlin.
        /// </summary>
        public static ZoneInfo[] simple_time_zone_map = new ZoneInfo[] {
        new ZoneInfo("GB", "+0", "Europe", "London", "Europe/London", "GMT Standard Time"),
        new ZoneInfo("IE", "+0", "Europe", "Dublin", "Europe/Dublin", "Greenwich Standard Time"),
        new ZoneInfo("MA", "+0", "Africa", "Casablanca", "Africa/Casablanca", "Morocco Standard Time"),
        new ZoneInfo("DE", "+1", "Europe", "Berlin", "Europe/Berlin", "Central Europe Standard Time"),
        new ZoneInfo("FR", "+1", "Europe", "Paris", "Europe/Paris", "W. Europe Standard Time"),
        new ZoneInfo("TN", "+1", "Africa", "Tunis", "Africa/Tunis", "W. Central Africa Standard Time"),
        new ZoneInfo("IT", "+1", "Europe", "Rome", "Europe/Rome", "Romance Standard Time"),
        new ZoneInfo("FI", "+2", "Europe", "Helsinki", "Europe/Helsinki", "E. Europe Standard Time"),
        new ZoneInfo("EG", "+2", "Africa", "Cairo", "Africa/Cairo", "Egypt Standard Time"),
        new ZoneInfo("NA", "+2", "Africa", "Windhoek", "Africa/Windhoek", "Namibia Standard Time"),
        new ZoneInfo("CY", "+2", "Asia", "Nicosia", "Asia/Nicosia", "Middle East Standard Time"),
        new ZoneInfo("LB", "+2", "Asia", "Beirut", "Asia/Beirut", "Syria Standard Time"),
        new ZoneInfo("ZA", "+2", "Africa", "Johannesburg", "Africa/Johannesburg", "South Africa Standard Time"),
        new ZoneInfo("PS", "+2", "Asia", "Gaza", "Asia/Gaza", "Jordan Standard Time"),
        new ZoneInfo("RU", "+3", "Europe", "Moscow", "Europe/Moscow", "Russian Standard Time"),
        new ZoneInfo("IL", "+3", "Asia", "Jerusalem", "Asia/Jerusalem", "Israel Standard Time"),
        new ZoneInfo("ET", "+3", "Africa", "Addis Ababa", "Africa/Addis_Ababa", "E. Africa Standard Time"),
        new ZoneInfo("KM", "+3", "Indian", "Comoro", "Indian/Comoro", "Arabic Standard Time"),
        new ZoneInfo("MG", "+3", "Indian", "Antananarivo", "Indian/Antananarivo", "Arab Standard Time"),
        new ZoneInfo("MU", "+4", "Indian", "Mauritius", "Indian/Mauritius", "Mauritius Standard Time"),
        new ZoneInfo("RU", "+4", "Europe", "Samara", "Europe/Samara", "Caucasus Standard Time"),
        new ZoneInfo("AE", "+4", "Asia", "Dubai", "Asia/Dubai", "Arabian Standard Time"),
        new ZoneInfo("AM", "+4", "Asia", "Yerevan", "Asia/Yerevan", "Azerbaijan Standard Time"),
        new ZoneInfo("GE", "+4", "Asia", "Tbilisi", "Asia/Tbilisi", "Georgian Standard Time"),
        new ZoneInfo("IR", "+4:30", "Asia", "Tehran", "Asia/Tehran", "Iran Standard Time"),
        new ZoneInfo("AF", "+4:30", "Asia", "Kabul", "Asia/Kabul", "Afghanistan Standard Time"),
        new ZoneInfo("MV", "+5", "Indian", "Maldives", "Indian/Maldives", "West Asia Standard Time"),
        new ZoneInfo("PK", "+5", "Asia", "Karachi", "Asia/Karachi", "Pakistan Standard Time"),
        new ZoneInfo("RU", "+5", "Asia", "Yekaterinburg", "Asia/Yekaterinburg", "Ekaterinburg Standard Time"),
        new ZoneInfo("LK", "+5:30", "Asia", "Colombo", "Asia/Colombo", "Sri Lanka Standard Time"),
        new ZoneInfo("BD", "+6", "Asia", "Dhaka", "Asia/Dhaka", "Central Asia Standard Time"),
        new ZoneInfo("KZ", "+6", "Asia", "Almaty", "Asia/Almaty", "N. Central Asia Standard Time"),
        new ZoneInfo("IO", "+6", "Indian", "Chagos", "Indian/Chagos", "Bangladesh Standard Time"),
        new ZoneInfo("MM", "+6:30", "Asia", "Rangoon", "Asia/Rangoon", "Myanmar Standard Time"),
        new ZoneInfo("RU", "+7", "Asia", "Krasnoyarsk", "Asia/Krasnoyarsk", "North Asia Standard Time"),
        new ZoneInfo("CX", "+7", "Indian", "Christmas", "Indian/Christmas", "SE Asia Standard Time"),
        new ZoneInfo("HK", "+8", "Asia", "Hong Kong", "Asia/Hong_Kong", "China Standard Time"),
        new ZoneInfo("RU", "+8", "Asia", "Irkutsk", "Asia/Irkutsk", "North Asia East Standard Time"),
        new ZoneInfo("SG", "+8", "Asia", "Singapore", "Asia/Singapore", "Singapore Standard Time"),
        new ZoneInfo("TW", "+8", "Asia", "Taipei", "Asia/Taipei", "Taipei Standard Time"),
        new ZoneInfo("MN", "+8", "Asia", "Ulaanbaatar", "Asia/Ulaanbaatar", "Ulaanbaatar Standard Time"),
        new ZoneInfo("AU", "+8", "Australia", "Perth", "Australia/Perth", "W. Australia Standard Time"),
        new ZoneInfo("JP", "+9", "Asia", "Tokyo", "Asia/Tokyo", "Tokyo Standard Time"),
        new ZoneInfo("RU", "+9", "Asia", "Yakutsk", "Asia/Yakutsk", "Yakutsk Standard Time"),
        new ZoneInfo("KR", "+9", "Asia", "Seoul", "Asia/Seoul", "Korea Standard Time"),
        new ZoneInfo("AU", "+9:30", "Australia", "Darwin", "Australia/Darwin", "Cen. Australia Standard Time"),
        new ZoneInfo("AU", "+10", "Australia", "Brisbane", "Australia/Brisbane", "E. Australia Standard Time"),
        new ZoneInfo("AU", "+10", "Australia", "Lindeman", "Australia/Lindeman", "AUS Eastern Standard Time"),
        new ZoneInfo("GU", "+10", "Pacific", "Guam", "Pacific/Guam", "West Pacific Standard Time"),
        new ZoneInfo("RU", "+10", "Asia", "Vladivostok", "Asia/Vladivostok", "Vladivostok Standard Time"),
        new ZoneInfo("FM", "+11", "Pacific", "Kosrae", "Pacific/Kosrae", "Central Pacific Standard Time"),
        new ZoneInfo("FJ", "+12", "Pacific", "Fiji", "Pacific/Fiji", "Fiji Standard Time"),
        new ZoneInfo("RU", "+12", "Asia", "Kamchatka", "Asia/Kamchatka", "Kamchatka Standard Time"),
        new ZoneInfo("NR", "+12", "Pacific", "Nauru", "Pacific/Nauru", "New Zealand Standard Time"),
        new ZoneInfo("TO", "+13", "Pacific", "Tongatapu", "Pacific/Tongatapu", "Tonga Standard Time"),
        new ZoneInfo("PT", "-1", "Atlantic", "Azores", "Atlantic/Azores", "Azores Standard Time"),
        new ZoneInfo("CV", "-1", "Atlantic", "Cape Verde", "Atlantic/Cape_Verde", "Cape Verde Standard Time"),
        new ZoneInfo("GS", "-2", "Atlantic", "South Georgia", "Atlantic/South_Georgia", "Mid-Atlantic Standard Time"),
        new ZoneInfo("AR", "-3", "America", "Buenos Aires", "America/Argentina/Buenos_Aires", "Argentina Standard Time"),
        new ZoneInfo("BR", "-3", "America", "Sao Paulo", "America/Sao_Paulo", "E. South America Standard Time"),
        new ZoneInfo("AR", "-3", "America", "Cordoba", "America/Argentina/Cordoba", "SA Eastern Standard Time"),
        new ZoneInfo("AR", "-3", "America", "Ushuaia", "America/Argentina/Ushuaia", "Montevideo Standard Time"),
        new ZoneInfo("BR", "-3", "America", "Sao Paulo", "America/Sao_Paulo", "Mid-Atlantic Standard Time"),
        new ZoneInfo("UY", "-3", "America", "Montevideo", "America/Montevideo", "Montevideo Standard Time"),
        new ZoneInfo("AQ", "-3", "Antarctica", "Rothera", "Antarctica/Rothera", "Greenland Standard Time"),
        new ZoneInfo("CA", "-4", "America", "Halifax", "America/Halifax", "Atlantic Standard Time"),
        new ZoneInfo("AQ", "-4", "Antarctica", "Palmer", "Antarctica/Palmer", "Paraguay Standard Time"),
        new ZoneInfo("US", "-5", "America", "New York", "America/New_York", "Eastern Standard Time"),
        new ZoneInfo("JM", "-5", "America", "Jamaica", "America/Jamaica", "US Eastern Standard Time"),
        new ZoneInfo("PE", "-5", "America", "Lima", "America/Lima", "SA Pacific Standard Time"),
        new ZoneInfo("US", "-6", "America", "Chicago", "America/Chicago", "Central Standard Time"),
        new ZoneInfo("CA", "-6", "America", "Edmonton", "America/Edmonton", "Canada Central Standard Time"),
        new ZoneInfo("GT", "-6", "America", "Guatemala", "America/Guatemala", "SA Western Standard Time"),
        new ZoneInfo("MX", "-6", "America", "Mexico City", "America/Mexico_City", "Central Standard Time (Mexico)"),
        new ZoneInfo("MX", "-6", "America", "Cancun", "America/Cancun", "Central America Standard Time"),
        new ZoneInfo("CL", "-4", "America", "Santiago", "America/Santiago", "Pacific SA Standard Time"),
        new ZoneInfo("US", "-7", "America", "Denver", "America/Denver", "Mountain Standard Time"),
        new ZoneInfo("US", "-7", "America", "Phoenix", "America/Phoenix", "US Mountain Standard Time"),
        new ZoneInfo("MX", "-7", "America", "Chihuahua", "America/Chihuahua", "Mountain Standard Time (Mexico)"),
        new ZoneInfo("US", "-8", "America", "Los Angeles", "America/Los_Angeles", "Pacific Standard Time"),
        new ZoneInfo("MX", "-8", "America", "Tijuana", "America/Tijuana", "Pacific Standard Time (Mexico)"),
        new ZoneInfo("US", "-9", "America", "Anchorage", "America/Anchorage", "Alaskan Standard Time"),
        new ZoneInfo("US", "-10", "Pacific", "Honolulu", "Pacific/Honolulu", "Hawaiian Standard Time"),
        new ZoneInfo("WS", "-11", "Pacific", "Apia", "Pacific/Apia", "Samoa Standard Time"),
        new ZoneInfo(null, null, null, null, null) };
    }
}
