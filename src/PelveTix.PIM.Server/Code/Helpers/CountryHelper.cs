/*
 * Supplies the country choices for a select list and turns a stored two-letter code back into its
 * display name. GetCountries builds a fresh list on each call: a placeholder with an empty value,
 * then the countries in order of display name. GetCountryNameFromCode calls it and returns the
 * Text of the first item whose Value equals the code. No state is kept between calls and no call
 * order is needed. The Value is what a form posts and what gets stored, so a record saved under a
 * code that is later changed or removed here will look up as null.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace PelveTix.PIM.Server.Code.Helpers
{
    /// <summary>
    /// Holds no fields and reads no configuration, so every result depends only on the literals
    /// below. The list is the same for every tenant, user and culture, and the English Text is not
    /// localized here.
    /// </summary>
    public static class CountryHelper
    {
        /// <summary>
        /// Maps a two-letter code back to the display name shown in the dropdown. It reads from
        /// GetCountries, so the name returned is always the same text the user saw when picking
        /// that code, and any entry added, renamed or removed there changes the result here too.
        /// </summary>
        public static string GetCountryNameFromCode(string countryCode)
        {
            // The whole list is rebuilt on every call, so each lookup allocates all the items and
            // scans them linearly; callers resolving many codes in a loop pay that cost each time.
            var allCountries = GetCountries();
            // Matching is exact and case-sensitive string equality on Value, so "us" or " US"
            // finds nothing; codes must be passed as the upper-case two-letter form stored below.
            // FirstOrDefault returns the first match in list order, so if two entries ever shared
            // a code, the one added earlier would win and the later one could never be looked up
            // by code.
            var res = allCountries.FirstOrDefault(x=>x.Value == countryCode);
            // Returns null when no entry matches, including when countryCode is null, because no
            // entry has a null Value. An empty string does not return null: it matches the first
            // entry and yields "- Not Chosen -", so callers that treat an empty code as "no
            // country" get that placeholder text rather than null.
            return res?.Text;
        }

        /// <summary>
        /// Builds the dropdown choices: one placeholder followed by the countries in alphabetical
        /// order of display name, each with its two-letter code as Value. A new list with new items
        /// is returned on each call, so a caller may mark one item Selected or reorder the list
        /// without affecting other requests or later calls. Keep the order alphabetical by Text,
        /// not by code, because this is the order users see; several codes do not sort with their
        /// names, for example Germany "DE" or Switzerland "CH".
        /// </summary>
        public static List<SelectListItem> GetCountries()
        {
            // Items are appended in display order, so an item's index is its place in the
            // dropdown: 0 is the placeholder, 1 is Afghanistan and the last is Zimbabwe. Code that
            // picks an item by index instead of by Value will point at a different country
            // whenever an entry is inserted above it.
            List<SelectListItem> countries = new();
            // The placeholder must stay first so the dropdown opens on it when nothing is chosen.
            // Its empty Value is what gets posted when the user makes no choice, so a
            // required-field check on the bound property can reject it, and stored empty values
            // display as this text through GetCountryNameFromCode.
            countries.Add(new()
            {
                Text = "- Not Chosen -",
                Value = ""
            });
            // Each Value must be unique across the list and must not be empty, since the empty
            // value is reserved for the placeholder and the lookup returns only the first matching
            // entry.
            countries.Add(new()
            {
                Text = "Afghanistan",
                Value = "AF"
            });
            // "AL" belongs to Albania, not to Algeria below, so GetCountryNameFromCode("AL")
            // returns "Albania". An Algeria record saved with a guessed "AL" would display as
            // Albania instead of failing.
            countries.Add(new()
            {
                Text = "Albania",
                Value = "AL"
            });
            // DZ shares no first letter with the name, so this entry sits under A in the dropdown.
            // If the list were ever ordered by Value, it would land after Dominican Republic (DO).
            countries.Add(new()
            {
                Text = "Algeria",
                Value = "DZ"
            });
            countries.Add(new()
            {
                Text = "Andorra",
                Value = "AD"
            });
            countries.Add(new()
            {
                Text = "Angola",
                Value = "AO"
            });
            countries.Add(new()
            {
                Text = "Antigua and Barbuda",
                Value = "AG"
            });
            countries.Add(new()
            {
                Text = "Argentina",
                Value = "AR"
            });
            countries.Add(new()
            {
                Text = "Armenia",
                Value = "AM"
            });
            countries.Add(new()
            {
                Text = "Australia",
                Value = "AU"
            });
            countries.Add(new()
            {
                Text = "Austria",
                Value = "AT"
            });
            countries.Add(new()
            {
                Text = "Azerbaijan",
                Value = "AZ"
            });
            // Bahamas (BS) comes before Bahrain (BH) by Text, although its code sorts later. The
            // list therefore cannot be reordered by Value without changing what users see.
            countries.Add(new()
            {
                Text = "Bahamas",
                Value = "BS"
            });
            countries.Add(new()
            {
                Text = "Bahrain",
                Value = "BH"
            });
            countries.Add(new()
            {
                Text = "Bangladesh",
                Value = "BD"
            });
            countries.Add(new()
            {
                Text = "Barbados",
                Value = "BB"
            });
            // The code is BY, not BE. "BE" is Belgium on the next entry, so a lookup with "BE"
            // returns "Belgium".
            countries.Add(new()
            {
                Text = "Belarus",
                Value = "BY"
            });
            countries.Add(new()
            {
                Text = "Belgium",
                Value = "BE"
            });
            countries.Add(new()
            {
                Text = "Belize",
                Value = "BZ"
            });
            countries.Add(new()
            {
                Text = "Benin",
                Value = "BJ"
            });
            countries.Add(new()
            {
                Text = "Bhutan",
                Value = "BT"
            });
            countries.Add(new()
            {
                Text = "Bolivia",
                Value = "BO"
            });
            countries.Add(new()
            {
                Text = "Bosnia and Herzegovina",
                Value = "BA"
            });
            countries.Add(new()
            {
                Text = "Botswana",
                Value = "BW"
            });
            countries.Add(new()
            {
                Text = "Brazil",
                Value = "BR"
            });
            // Like Syrian Arab Republic and Viet Nam, this Text uses a longer formal form while
            // its neighbours use short names. Its place still follows the first word, so it sits
            // between Brazil and Bulgaria.
            countries.Add(new()
            {
                Text = "Brunei Darussalam",
                Value = "BN"
            });
            countries.Add(new()
            {
                Text = "Bulgaria",
                Value = "BG"
            });
            countries.Add(new()
            {
                Text = "Burkina Faso",
                Value = "BF"
            });
            countries.Add(new()
            {
                Text = "Burundi",
                Value = "BI"
            });
            // Sorted under "Cabo", which puts it before Cambodia. If the Text were changed to
            // another form of the name, the entry would have to move to keep the list alphabetical
            // by Text.
            countries.Add(new()
            {
                Text = "Cabo Verde",
                Value = "CV"
            });
            // The code starts with K, so in any order by Value this entry would sit among the K
            // codes, next to Kenya's KG neighbour KH slot between Kyrgyzstan (KG) and Kiribati
            // (KI), far from its C neighbours in the dropdown.
            countries.Add(new()
            {
                Text = "Cambodia",
                Value = "KH"
            });
            countries.Add(new()
            {
                Text = "Cameroon",
                Value = "CM"
            });
            countries.Add(new()
            {
                Text = "Canada",
                Value = "CA"
            });
            countries.Add(new()
            {
                Text = "Central African Republic",
                Value = "CF"
            });
            // TD shares no letter with the start of the name. A check that compares the first
            // letter of Value with the first letter of Text would flag this entry and many others,
            // even though they are correct.
            countries.Add(new()
            {
                Text = "Chad",
                Value = "TD"
            });
            countries.Add(new()
            {
                Text = "Chile",
                Value = "CL"
            });
            countries.Add(new()
            {
                Text = "China",
                Value = "CN"
            });
            countries.Add(new()
            {
                Text = "Colombia",
                Value = "CO"
            });
            countries.Add(new()
            {
                Text = "Comoros",
                Value = "KM"
            });
            // The two Congo entries share their first word and differ only in the bracketed part,
            // which also sets their order ("(Congo-" before "(Democratic"). Their codes CG and CD
            // differ by one letter, so a one-letter slip in a stored code shows the other Congo
            // and the lookup does not fail.
            countries.Add(new()
            {
                Text = "Congo (Congo-Brazzaville)",
                Value = "CG"
            });
            countries.Add(new()
            {
                Text = "Congo (Democratic Republic)",
                Value = "CD"
            });
            countries.Add(new()
            {
                Text = "Costa Rica",
                Value = "CR"
            });
            // This is the one Text with a non-ASCII letter. Its place between Costa Rica and
            // Croatia follows a culture-aware comparison, which treats "Cô" like "Co". With an
            // ordinal sort, "ô" ranks above every ASCII letter, so the entry would move to after
            // Czechia and just before Denmark. When a Razor select helper renders the list, Text
            // is HTML-encoded, so the accent and apostrophe stay as plain characters here.
            countries.Add(new()
            {
                Text = "Côte d'Ivoire",
                Value = "CI"
            });
            countries.Add(new()
            {
                Text = "Croatia",
                Value = "HR"
            });
            countries.Add(new()
            {
                Text = "Cuba",
                Value = "CU"
            });
            countries.Add(new()
            {
                Text = "Cyprus",
                Value = "CY"
            });
            countries.Add(new()
            {
                Text = "Czechia",
                Value = "CZ"
            });
            countries.Add(new()
            {
                Text = "Denmark",
                Value = "DK"
            });
            countries.Add(new()
            {
                Text = "Djibouti",
                Value = "DJ"
            });
            // Dominica (DM) sorts before Dominican Republic (DO) because its Text is a prefix of
            // the longer one. Any matching on Text must compare whole strings, since a starts-with
            // test on "Dominica" hits both entries.
            countries.Add(new()
            {
                Text = "Dominica",
                Value = "DM"
            });
            countries.Add(new()
            {
                Text = "Dominican Republic",
                Value = "DO"
            });
            countries.Add(new()
            {
                Text = "Ecuador",
                Value = "EC"
            });
            countries.Add(new()
            {
                Text = "Egypt",
                Value = "EG"
            });
            // Unlike Bahamas or Gambia, this Text keeps its article, so the entry sorts under E
            // between Egypt and Equatorial Guinea. Its code SV would place it among the S codes.
            countries.Add(new()
            {
                Text = "El Salvador",
                Value = "SV"
            });
            countries.Add(new()
            {
                Text = "Equatorial Guinea",
                Value = "GQ"
            });
            countries.Add(new()
            {
                Text = "Eritrea",
                Value = "ER"
            });
            countries.Add(new()
            {
                Text = "Estonia",
                Value = "EE"
            });
            // The code SZ starts with S while the Text starts with E, so the entry sorts among the
            // E names in the dropdown. Stored values keep SZ whatever name the Text shows.
            countries.Add(new()
            {
                Text = "Eswatini",
                Value = "SZ"
            });
            countries.Add(new()
            {
                Text = "Ethiopia",
                Value = "ET"
            });
            countries.Add(new()
            {
                Text = "Fiji",
                Value = "FJ"
            });
            countries.Add(new()
            {
                Text = "Finland",
                Value = "FI"
            });
            countries.Add(new()
            {
                Text = "France",
                Value = "FR"
            });
            countries.Add(new()
            {
                Text = "Gabon",
                Value = "GA"
            });
            countries.Add(new()
            {
                Text = "Gambia",
                Value = "GM"
            });
            countries.Add(new()
            {
                Text = "Georgia",
                Value = "GE"
            });
            // The code comes from the country's own name, not its English one, so it does not
            // follow the letters of Text; check codes against the standard list rather than
            // deriving them from the name.
            countries.Add(new()
            {
                Text = "Germany",
                Value = "DE"
            });
            countries.Add(new()
            {
                Text = "Ghana",
                Value = "GH"
            });
            countries.Add(new()
            {
                Text = "Greece",
                Value = "GR"
            });
            countries.Add(new()
            {
                Text = "Grenada",
                Value = "GD"
            });
            countries.Add(new()
            {
                Text = "Guatemala",
                Value = "GT"
            });
            // Four entries contain the word Guinea: Equatorial Guinea (GQ), Guinea (GN),
            // Guinea-Bissau (GW) and Papua New Guinea (PG). Exact Value matching, as in
            // GetCountryNameFromCode, tells them apart. A contains-search on Text for "Guinea"
            // would return all four.
            countries.Add(new()
            {
                Text = "Guinea",
                Value = "GN"
            });
            // Sits right after Guinea because "Guinea" is a prefix of "Guinea-Bissau", and the
            // shorter string sorts first.
            countries.Add(new()
            {
                Text = "Guinea-Bissau",
                Value = "GW"
            });
            countries.Add(new()
            {
                Text = "Guyana",
                Value = "GY"
            });
            countries.Add(new()
            {
                Text = "Haiti",
                Value = "HT"
            });
            countries.Add(new()
            {
                Text = "Honduras",
                Value = "HN"
            });
            countries.Add(new()
            {
                Text = "Hungary",
                Value = "HU"
            });
            countries.Add(new()
            {
                Text = "Iceland",
                Value = "IS"
            });
            countries.Add(new()
            {
                Text = "India",
                Value = "IN"
            });
            countries.Add(new()
            {
                Text = "Indonesia",
                Value = "ID"
            });
            countries.Add(new()
            {
                Text = "Iran",
                Value = "IR"
            });
            countries.Add(new()
            {
                Text = "Iraq",
                Value = "IQ"
            });
            countries.Add(new()
            {
                Text = "Ireland",
                Value = "IE"
            });
            countries.Add(new()
            {
                Text = "Israel",
                Value = "IL"
            });
            countries.Add(new()
            {
                Text = "Italy",
                Value = "IT"
            });
            countries.Add(new()
            {
                Text = "Jamaica",
                Value = "JM"
            });
            countries.Add(new()
            {
                Text = "Japan",
                Value = "JP"
            });
            countries.Add(new()
            {
                Text = "Jordan",
                Value = "JO"
            });
            countries.Add(new()
            {
                Text = "Kazakhstan",
                Value = "KZ"
            });
            countries.Add(new()
            {
                Text = "Kenya",
                Value = "KE"
            });
            countries.Add(new()
            {
                Text = "Kiribati",
                Value = "KI"
            });
            // The bracketed word, not the country word, orders the two Korea entries: "North"
            // before "South". This entry is KP and the next is KR, so neither code shares letters
            // with its qualifier.
            countries.Add(new()
            {
                Text = "Korea (North)",
                Value = "KP"
            });
            countries.Add(new()
            {
                Text = "Korea (South)",
                Value = "KR"
            });
            countries.Add(new()
            {
                Text = "Kuwait",
                Value = "KW"
            });
            countries.Add(new()
            {
                Text = "Kyrgyzstan",
                Value = "KG"
            });
            countries.Add(new()
            {
                Text = "Laos",
                Value = "LA"
            });
            countries.Add(new()
            {
                Text = "Latvia",
                Value = "LV"
            });
            countries.Add(new()
            {
                Text = "Lebanon",
                Value = "LB"
            });
            countries.Add(new()
            {
                Text = "Lesotho",
                Value = "LS"
            });
            countries.Add(new()
            {
                Text = "Liberia",
                Value = "LR"
            });
            countries.Add(new()
            {
                Text = "Libya",
                Value = "LY"
            });
            countries.Add(new()
            {
                Text = "Liechtenstein",
                Value = "LI"
            });
            countries.Add(new()
            {
                Text = "Lithuania",
                Value = "LT"
            });
            countries.Add(new()
            {
                Text = "Luxembourg",
                Value = "LU"
            });
            countries.Add(new()
            {
                Text = "Madagascar",
                Value = "MG"
            });
            countries.Add(new()
            {
                Text = "Malawi",
                Value = "MW"
            });
            countries.Add(new()
            {
                Text = "Malaysia",
                Value = "MY"
            });
            countries.Add(new()
            {
                Text = "Maldives",
                Value = "MV"
            });
            countries.Add(new()
            {
                Text = "Mali",
                Value = "ML"
            });
            countries.Add(new()
            {
                Text = "Malta",
                Value = "MT"
            });
            countries.Add(new()
            {
                Text = "Marshall Islands",
                Value = "MH"
            });
            countries.Add(new()
            {
                Text = "Mauritania",
                Value = "MR"
            });
            countries.Add(new()
            {
                Text = "Mauritius",
                Value = "MU"
            });
            countries.Add(new()
            {
                Text = "Mexico",
                Value = "MX"
            });
            // FM starts with F, so among stored or posted codes this entry sits near Finland (FI)
            // and France (FR), while the dropdown shows it among the M names.
            countries.Add(new()
            {
                Text = "Micronesia",
                Value = "FM"
            });
            countries.Add(new()
            {
                Text = "Moldova",
                Value = "MD"
            });
            countries.Add(new()
            {
                Text = "Monaco",
                Value = "MC"
            });
            countries.Add(new()
            {
                Text = "Mongolia",
                Value = "MN"
            });
            countries.Add(new()
            {
                Text = "Montenegro",
                Value = "ME"
            });
            countries.Add(new()
            {
                Text = "Morocco",
                Value = "MA"
            });
            countries.Add(new()
            {
                Text = "Mozambique",
                Value = "MZ"
            });
            countries.Add(new()
            {
                Text = "Myanmar",
                Value = "MM"
            });
            countries.Add(new()
            {
                Text = "Namibia",
                Value = "NA"
            });
            countries.Add(new()
            {
                Text = "Nauru",
                Value = "NR"
            });
            countries.Add(new()
            {
                Text = "Nepal",
                Value = "NP"
            });
            countries.Add(new()
            {
                Text = "Netherlands",
                Value = "NL"
            });
            countries.Add(new()
            {
                Text = "New Zealand",
                Value = "NZ"
            });
            countries.Add(new()
            {
                Text = "Nicaragua",
                Value = "NI"
            });
            // Niger (NE) comes before Nigeria (NG) because its Text is a prefix of the other. The
            // codes differ, so GetCountryNameFromCode("NE") returns "Niger" and never "Nigeria".
            countries.Add(new()
            {
                Text = "Niger",
                Value = "NE"
            });
            countries.Add(new()
            {
                Text = "Nigeria",
                Value = "NG"
            });
            // Sorted under N by its Text while the code starts with M. Records for this entry hold
            // "MK", so a lookup with any N code will not find it.
            countries.Add(new()
            {
                Text = "North Macedonia",
                Value = "MK"
            });
            countries.Add(new()
            {
                Text = "Norway",
                Value = "NO"
            });
            countries.Add(new()
            {
                Text = "Oman",
                Value = "OM"
            });
            countries.Add(new()
            {
                Text = "Pakistan",
                Value = "PK"
            });
            countries.Add(new()
            {
                Text = "Palau",
                Value = "PW"
            });
            countries.Add(new()
            {
                Text = "Panama",
                Value = "PA"
            });
            countries.Add(new()
            {
                Text = "Papua New Guinea",
                Value = "PG"
            });
            countries.Add(new()
            {
                Text = "Paraguay",
                Value = "PY"
            });
            countries.Add(new()
            {
                Text = "Peru",
                Value = "PE"
            });
            countries.Add(new()
            {
                Text = "Philippines",
                Value = "PH"
            });
            countries.Add(new()
            {
                Text = "Poland",
                Value = "PL"
            });
            countries.Add(new()
            {
                Text = "Portugal",
                Value = "PT"
            });
            countries.Add(new()
            {
                Text = "Qatar",
                Value = "QA"
            });
            countries.Add(new()
            {
                Text = "Romania",
                Value = "RO"
            });
            countries.Add(new()
            {
                Text = "Russia",
                Value = "RU"
            });
            countries.Add(new()
            {
                Text = "Rwanda",
                Value = "RW"
            });
            // The three Saint entries are ordered by the word after "Saint", and none of their
            // codes (KN, LC, VC) starts with S. In a list of stored codes they appear under K, L
            // and V.
            countries.Add(new()
            {
                Text = "Saint Kitts and Nevis",
                Value = "KN"
            });
            countries.Add(new()
            {
                Text = "Saint Lucia",
                Value = "LC"
            });
            countries.Add(new()
            {
                Text = "Saint Vincent and the Grenadines",
                Value = "VC"
            });
            // WS is the only W code in the list. Ordered by Value, Samoa would be near the end,
            // but by Text it stays among the S names.
            countries.Add(new()
            {
                Text = "Samoa",
                Value = "WS"
            });
            countries.Add(new()
            {
                Text = "San Marino",
                Value = "SM"
            });
            countries.Add(new()
            {
                Text = "Sao Tome and Principe",
                Value = "ST"
            });
            countries.Add(new()
            {
                Text = "Saudi Arabia",
                Value = "SA"
            });
            countries.Add(new()
            {
                Text = "Senegal",
                Value = "SN"
            });
            // The code is RS, not SE or SR. "SE" is Sweden and "SR" is Suriname further down, so a
            // guessed code shows a different country instead of returning null.
            countries.Add(new()
            {
                Text = "Serbia",
                Value = "RS"
            });
            countries.Add(new()
            {
                Text = "Seychelles",
                Value = "SC"
            });
            countries.Add(new()
            {
                Text = "Sierra Leone",
                Value = "SL"
            });
            countries.Add(new()
            {
                Text = "Singapore",
                Value = "SG"
            });
            countries.Add(new()
            {
                Text = "Slovakia",
                Value = "SK"
            });
            countries.Add(new()
            {
                Text = "Slovenia",
                Value = "SI"
            });
            countries.Add(new()
            {
                Text = "Solomon Islands",
                Value = "SB"
            });
            countries.Add(new()
            {
                Text = "Somalia",
                Value = "SO"
            });
            // ZA sorts just before Zambia (ZM), so in an order by Value this entry would move to
            // near the end of the list. By Text it sits among the S names.
            countries.Add(new()
            {
                Text = "South Africa",
                Value = "ZA"
            });
            // South Sudan (SS) and Sudan (SD) are separate entries with separate codes. The Text
            // of one contains the other, so a contains-search on "Sudan" matches both.
            countries.Add(new()
            {
                Text = "South Sudan",
                Value = "SS"
            });
            // ES is Spain, not Estonia (EE) or El Salvador (SV). The dropdown posts "ES" for this
            // entry, and GetCountryNameFromCode("ES") returns "Spain".
            countries.Add(new()
            {
                Text = "Spain",
                Value = "ES"
            });
            // Sorted under S by its two-word name, while its code LK falls between Liechtenstein
            // (LI) and Liberia (LR) in code order.
            countries.Add(new()
            {
                Text = "Sri Lanka",
                Value = "LK"
            });
            countries.Add(new()
            {
                Text = "Sudan",
                Value = "SD"
            });
            countries.Add(new()
            {
                Text = "Suriname",
                Value = "SR"
            });
            countries.Add(new()
            {
                Text = "Sweden",
                Value = "SE"
            });
            countries.Add(new()
            {
                Text = "Switzerland",
                Value = "CH"
            });
            countries.Add(new()
            {
                Text = "Syrian Arab Republic",
                Value = "SY"
            });
            countries.Add(new()
            {
                Text = "Tajikistan",
                Value = "TJ"
            });
            countries.Add(new()
            {
                Text = "Tanzania",
                Value = "TZ"
            });
            countries.Add(new()
            {
                Text = "Thailand",
                Value = "TH"
            });
            countries.Add(new()
            {
                Text = "Timor-Leste",
                Value = "TL"
            });
            countries.Add(new()
            {
                Text = "Togo",
                Value = "TG"
            });
            countries.Add(new()
            {
                Text = "Tonga",
                Value = "TO"
            });
            countries.Add(new()
            {
                Text = "Trinidad and Tobago",
                Value = "TT"
            });
            countries.Add(new()
            {
                Text = "Tunisia",
                Value = "TN"
            });
            // Forms post "TR" and records store "TR", so changing this Text later changes only
            // what is displayed, not any stored data.
            countries.Add(new()
            {
                Text = "Turkey",
                Value = "TR"
            });
            countries.Add(new()
            {
                Text = "Turkmenistan",
                Value = "TM"
            });
            countries.Add(new()
            {
                Text = "Tuvalu",
                Value = "TV"
            });
            countries.Add(new()
            {
                Text = "Uganda",
                Value = "UG"
            });
            countries.Add(new()
            {
                Text = "Ukraine",
                Value = "UA"
            });
            // By Text this is the first of the three United entries, because "Arab" sorts before
            // "Kingdom" and "States". Its code AE would instead put it between Andorra (AD) and
            // Afghanistan (AF).
            countries.Add(new()
            {
                Text = "United Arab Emirates",
                Value = "AE"
            });
            // Text is the full formal name while most entries use a short form, so searches or
            // sorts by name should not assume short names throughout.
            countries.Add(new()
            {
                Text = "United Kingdom of Great Britain and Northern Ireland",
                Value = "GB"
            });
            // Only the exact "US" finds this entry; "USA" passed to GetCountryNameFromCode returns
            // null.
            countries.Add(new()
            {
                Text = "United States of America",
                Value = "US"
            });
            countries.Add(new()
            {
                Text = "Uruguay",
                Value = "UY"
            });
            countries.Add(new()
            {
                Text = "Uzbekistan",
                Value = "UZ"
            });
            countries.Add(new()
            {
                Text = "Vanuatu",
                Value = "VU"
            });
            countries.Add(new()
            {
                Text = "Venezuela",
                Value = "VE"
            });
            // The Text is written as two words. Any code that compares Text with the one-word
            // spelling "Vietnam" will not match this entry; its code is VN.
            countries.Add(new()
            {
                Text = "Viet Nam",
                Value = "VN"
            });
            countries.Add(new()
            {
                Text = "Yemen",
                Value = "YE"
            });
            countries.Add(new()
            {
                Text = "Zambia",
                Value = "ZM"
            });
            // Last by Text. A new country whose name sorts after "Zimbabwe" goes after this entry;
            // any other new entry must be inserted at its alphabetical place, not appended here.
            countries.Add(new()
            {
                Text = "Zimbabwe",
                Value = "ZW"
            });
            // No item is marked Selected and the list is returned as a mutable List. A caller that
            // wants the current country preselected must mark the item whose Value equals the
            // stored code.
            return countries;
        }
    }
}
