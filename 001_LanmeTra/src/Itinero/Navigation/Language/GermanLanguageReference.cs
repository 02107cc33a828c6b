/*
 * Translates English navigation words and instruction templates into German through a string
 * indexer. The input is lowercased and matched against fixed keys: compass directions become
 * German adjectives, turn directions become capitalized words, and sentence templates become
 * German templates that keep the same {0}/{1} placeholders. Any text without a matching key comes
 * back unchanged.
 */
using System;
using Itinero.Navigation.Language;

namespace Itinero.Navigation.Language
{
    public class GermanLanguageReference : ILanguageReference
    {

        /// <summary>
        /// Matching uses the lowercased input, so "North" and "NORTH" both give "nördlich". A null
        /// value throws from ToLower.
        /// </summary>
        public string this[string value]
        {
            get
            {
                switch (value.ToLower())
                {
                    case "north":
                        return "nördlich";
                    case "south":
                        return "südlich";
                    case "east":
                        return "östlich";
                    case "west":
                        return "westlich";
                    case "southwest":
                        return "südwestlich";
                    case "southeast":
                        return "südöstlich";
                    case "northwest":
                        return "nordwestlich";
                    case "northeast":
                        return "nordöstlich";
                    // The template keys still contain their composite-format placeholders. Each
                    // German result keeps the same placeholder count, so the same arguments can be
                    // formatted into it.
                    case "start {0}.":
                        return "Starten Sie in {0}er Richtung.";
                    //{"type":"turn","text":"left.","text_turn":"turn","text_direction":"left","text_street":null}
                    case "turn {0}.":
                        return "{0} abbiegen.";
                    case "turn {0} on {1}.":
                        return "{0} abbiegen auf {1}.";
                    // Direction words are capitalized because they begin the German sentence. For
                    // example, "turn {0}." gives "{0} abbiegen.", and filling it with "Links"
                    // yields "Links abbiegen.".
                    case "left":
                        return "Links";
                    case "sharpleft":
                        return "Scharf Links";
                    case "slightlyleft":
                        return "Halb Links";
                    case "right":
                        return "Rechts";
                    case "sharpright":
                        return "Scharf Rechts";
                    case "slightlyright":
                        return "Halb Rechts";


                    // Combined with "straighton", this gives "Geradeaus auf {1}.", where the
                    // street name fills {1}.
                    case "go {0} on {1}.":
                        return "{0} auf {1}.";                       //go straight on Damarock Weg
                    case "go {0}.":
                        return "{0}.";

                    case "straighton":
                        return "Geradeaus";
                    // Roundabout sentences only match when the whole lowercased sentence is
                    // identical to a key. The numbered exits each have their own key, and the
                    // generic key keeps the literal "{0}th" placeholder text.
                    case "take the first exit at the next roundabout.":
                        return "Nehmen Sie die erste Ausfahrt aus dem Kreisverkehr.";
                    case "take the second exit at the next roundabout.":
                        return "Nehmen Sie die zweite Ausfahrt aus dem Kreisverkehr.";
                    case "take the third exit at the next roundabout.":
                        return "Nehmen Sie die dritte Ausfahrt aus dem Kreisverkehr.";
                    case "take the forth exit at the next roundabout.":
                        return "Nehmen Sie die vierte Ausfahrt aus dem Kreisverkehr.";
                    case "take the {0}th exit at the next roundabout.":
                        return "Nehmen Sie die {0} Ausfahrt aus dem Kreisverkehr.";
                    case "arrived at destination.":
                        return "Sie haben das Ziel erreicht.";
                }
                // Unmatched input is returned in its original casing, not the lowercased form, so
                // street names pass through untouched.
                return value;
            }
        }

    }
}
