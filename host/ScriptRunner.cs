// The host's input script: one command a line (see README.md); it drives the engine stand-in's frames and input.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace GameHost
{
    public class ScriptRunner
    {
        /// <summary>
        /// Log lines from Debug go to this same writer, so they appear between the command echoes
        /// in the order they happen.
        /// </summary>
        readonly TextWriter output;

        public ScriptRunner(TextWriter output)
        {
            this.output = output;
            UnityEngine.Debug.Output = output;
            // Installs Scenes.Build as the engine's scene builder, so the runner must exist before
            // the first scene command.
            Engine.SceneBuilder = Scenes.Build;
        }

        /// <summary>
        /// Parses with the invariant culture so "0.5" reads the same on any machine locale; text
        /// that is not a number throws FormatException.
        /// </summary>
        static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>
        /// What the sticker screen saves when the player puts an ability sticker on a heroine's phone:
        /// the sticker is collected and placed, so the next stage equips its ability. What the screen
        /// refuses is refused with its message key: no room on the phone, another heroine's sticker,
        /// a second ability of the same mode.
        /// </summary>
        static string Equip(CharacterName girl, SpecialAbilityType ability)
        {
            // The total adds the new sticker's size to every sticker already on this heroine's
            // phone, and modeTaken notes whether any worn ability sticker shares the new one's
            // mode.
            StickerData sticker = DataManager.instance.stickerDatabase.GetStickerAbility(ability);
            int size = sticker.size;
            bool modeTaken = false;
            foreach (StickerDataObj worn in Player.instance.GetStickersForPPGirl(girl))
            {
                StickerData data = DataManager.instance.stickerDatabase.GetSticker(worn.uid);
                size += data.size;
                modeTaken |= data.type == StickerType.Ability && data.mode == sticker.mode;
            }
            // The checks run in this order, so a sticker failing several reports only the first.
            // The heroine test compares enum names as text, so both enums must spell the names
            // alike.
            if (size > 100) return "STICKER_MSG1";
            // STICKER_MSG6, 7 and 8 name Blossom, Bubbles and Buttercup.
            if (sticker.ppgirlRestriction != StickerPPGirlRestriction.None && sticker.ppgirlRestriction.ToString() != girl.ToString())
                return "STICKER_MSG" + (5 + (int)sticker.ppgirlRestriction);
            if (modeTaken) return sticker.mode == StickerGameMode.Spice ? "STICKER_MSG3" : "STICKER_MSG4";
            Player.instance.CollectSticker(sticker);
            // Takes the last entry of collectedStickers as the sticker CollectSticker just added,
            // and places it at Vector3.zero.
            Player.instance.AddStickerForPPGirl(girl, Player.instance.data.collectedStickers[Player.instance.data.collectedStickers.Count - 1], Vector3.zero);
            Player.Save();
            return null;
        }

        /// <summary>Runs one command of the script.</summary>
        public void Run(string line)
        {
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            // A null separator array splits on any whitespace; a line left empty after the # cut
            // returns with no echo and no frame.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            // The echo is the normalized command: "  tap 3   4 # go" prints "> tap 3 4". A missing
            // argument throws IndexOutOfRangeException.
            output.WriteLine("> " + string.Join(" ", words));
            switch (words[0])
            {
                case "scene":
                    // Scenes receives the whole word array, with "scene" at index 0. One frame is
                    // stepped so the new scene has run once before the next command.
                    Scenes.Arguments = words;
                    Engine.LoadScene(words[1]);
                    Engine.Step();
                    break;
                case "wait":
                    Engine.Run(Num(words[1]));
                    break;
                case "orient":
                    Input.deviceOrientation = (DeviceOrientation)Enum.Parse(typeof(DeviceOrientation), words[1]);
                    Engine.Step();
                    break;
                case "key":
                    // The key is down for exactly one frame and up on the next, so the game sees
                    // one press and one release.
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]);
                    Input.SetKey(key, true);
                    Engine.Step();
                    Input.SetKey(key, false);
                    Engine.Step();
                    break;
                case "touch":
                    // touch, drag and release take raw screen coordinates; tap, hold and swipe
                    // take grid cells and convert them with CellOnScreen.
                    Pointer.Down(new Vector2(Num(words[1]), Num(words[2])));
                    break;
                case "drag":
                    Pointer.Drag(new Vector2(Num(words[1]), Num(words[2])));
                    break;
                case "release":
                    Pointer.Up();
                    break;
                case "tap":
                    Pointer.Tap(Pointer.CellOnScreen(Num(words[1]), Num(words[2])));
                    break;
                case "hold":
                    Pointer.Down(Pointer.CellOnScreen(Num(words[1]), Num(words[2])));
                    Engine.Run(Num(words[3]));
                    Pointer.Up();
                    break;
                case "swipe":
                    Pointer.Swipe(Pointer.CellOnScreen(Num(words[1]), Num(words[2])), Pointer.CellOnScreen(Num(words[3]), Num(words[4])));
                    break;
                case "equip":
                    // Enum.Parse is case-sensitive, and an unknown name throws ArgumentException.
                    // A refused equip prints its key and returns before anything is collected or
                    // saved.
                    string refused = Equip((CharacterName)Enum.Parse(typeof(CharacterName), words[1]), (SpecialAbilityType)Enum.Parse(typeof(SpecialAbilityType), words[2]));
                    if (refused != null) output.WriteLine("refused: " + refused);
                    break;
                case "show":
                    Show.Print(output);
                    break;
                default:
                    output.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
    }
}
