using System;
using System.IO;
using System.Linq;
using IxbeLia.Gba;
using IxbeLia.Gba.Trainer;
using IxbeLia.Tests.Core;
using IxbeLia.Tests.Games;
using IxbeLia.Tests.Songs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json.Linq;
using Terraria;
using Xunit;

namespace IxbeLia.Tests.Emu
{
    public class GbaJobTests : IDisposable
    {
        /// <summary>The console is closed after each test, as the player closes it, so its keys are the game's again.</summary>
        public void Dispose() => PokemonWindow.Close();

        /// <summary>Starts a game in the console's window and waits for the machine to run.</summary>
        static GbaMachine Run(string rom, bool resume = false)
        {
            Play.InWorld();
            Assert.True(PokemonGame.SelectGame(rom), PokemonGame.Problem);
            PokemonWindow.Open();
            PokemonGame.Start(resume);
            SongsPlay.Until(() => PokemonGame.Playing && PokemonGame.Screen != null && PokemonGame.Machine.FrameCount > 30, 60);
            Assert.True(PokemonGame.Playing, PokemonGame.Problem);
            return PokemonGame.Machine;
        }

        /// <summary>
        /// A Game Boy Advance program dropped on the game runs in the console: its red screen is the
        /// window's picture, its tone goes to the game's sound, and a key bound on the Controls page
        /// (kept in gba.json) presses the button.
        /// </summary>
        [Fact]
        public void GbaGameShowsSoundsAndTakesAReboundKey()
        {
            string rom = Path.Combine(HeadlessRun.Root, "red.gba");
            File.WriteAllBytes(rom, TestRoms.Gba());
            Play.InWorld();
            Assert.True(PokemonWindow.AddDroppedGames(new[] { rom }));
            GbaMachine machine = Run(rom);
            int loud = 0;
            Action<short[], int> sound = machine.AudioOut;
            machine.AudioOut = (samples, frames) => { loud += samples.Take(frames * 2).Count(s => s != 0); sound(samples, frames); };
            SongsPlay.Until(() => loud > 1000, 10);
            Assert.True(loud > 1000);
            Assert.True(machine.AudioQueued() > 0);
            var pixels = new Color[240 * 160];
            PokemonGame.Screen.GetData(pixels);
            Assert.Equal(new Color(255, 0, 0), pixels[240 * 80 + 120]);

            // W walks up until it is bound to A: then it presses A alone.
            GbaConfig.Bind(GbaButton.A, 0, Keys.W);
            Assert.Equal("W", (string)JObject.Parse(File.ReadAllText(GbaConfig.FilePath))["Keys"]["A"][0]);
            Assert.Equal(Keys.None, GbaConfig.Bindings[(int)GbaButton.Up, 0]);
            Main.keyState = new KeyboardState(Keys.W);
            PokemonGame.Update(true);
            Main.keyState = new KeyboardState();
            Assert.Equal(1 << 8, PokemonGame.Held);
            GbaConfig.ResetKeys();
            PokemonGame.Stop();
        }

        /// <summary>A slot keeps the moment with its picture; closing keeps a resume that the next start boots into, and the slot loads back.</summary>
        [Fact]
        public void SlotAndResumeBringTheGameBack()
        {
            string rom = Path.Combine(HeadlessRun.Root, "slots.gba");
            File.WriteAllBytes(rom, TestRoms.Gba("AIXS"));
            PokemonGame.AddGames(new[] { rom });
            Run(rom);
            GbaSaves.Save(3);
            SongsPlay.Until(() => GbaSaves.Busy < 0, 10);
            Assert.True(GbaSaves.Info(3).Used);
            Assert.True(File.Exists(PokemonGame.StatePath("slot3") + ".png"));
            PokemonGame.Stop();
            Assert.True(PokemonGame.HasResume);
            Run(rom, resume: true);
            GbaSaves.Load(3);
            SongsPlay.Until(() => PokemonGame.Toast == "Slot 3 loaded", 10);
            Assert.Equal("Slot 3 loaded", PokemonGame.Toast);
            PokemonGame.Stop();
        }

        /// <summary>
        /// On a FireRed-shaped image the character is built in: the player's frames and palette carry
        /// the character's colours, and the battle pictures go to the free space at the end.
        /// </summary>
        [Fact]
        public void TrainerBuilderPutsTheCharacterIntoTheRom()
        {
            string rom = Path.Combine(HeadlessRun.Root, "firered-shaped.gba");
            byte[] original = TestRoms.FireRedShaped();
            File.WriteAllBytes(rom, original);
            PokemonGame.AddGames(new[] { rom });
            Assert.True(PokemonGame.SelectGame(rom), PokemonGame.Problem);
            Assert.True(PokemonGame.SupportsTrainer);
            var look = new TrainerLook
            {
                Name = "Tess", Hair = 4, HairColor = new Rgb(200, 40, 40), SkinColor = new Rgb(240, 200, 160), EyeColor = new Rgb(40, 80, 200),
                ShirtColor = new Rgb(40, 200, 40), UndershirtColor = new Rgb(200, 200, 40), PantsColor = new Rgb(40, 40, 160), ShoeColor = new Rgb(120, 60, 20),
            };
            TrainerResult built = PokemonGame.BuildFor(look).Result;
            Assert.True(built.Frames.Count >= 9);
            Assert.Contains(new Rgb(40, 200, 40), built.Palette);
            var made = new FireRedRom(built.Rom);
            Assert.NotEqual(new FireRedRom(original).RawPalette(0x1100), made.RawPalette(0x1100));
            Assert.Contains(new Rgb(40, 200, 40), Enumerable.Range(0, 16).Select(i => FireRedRom.Bgr555(made.RawPalette(0x1100)[i * 2] | made.RawPalette(0x1100)[i * 2 + 1] << 8)));
            Assert.False(TrainerPics.FreeSpace(built.Rom));
            Assert.NotNull(built.Front);
            PokemonGame.RemoveGame(rom);
            File.Delete(rom);
        }

        /// <summary>A DS game asks for its core, which comes from the build server's stand-in, and then runs with both screens.</summary>
        [Fact]
        public void DsGameRunsOnACoreFromTheBuildServer()
        {
            Sites.Server.ToString();
            PokemonGame.SetEngine(DsEngine.DeSmuME);
            if (File.Exists(DsEngine.DeSmuME.Path)) File.Delete(DsEngine.DeSmuME.Path);
            string rom = Path.Combine(HeadlessRun.Root, "walker.nds");
            File.WriteAllBytes(rom, TestRoms.Nds());
            PokemonGame.AddGames(new[] { rom });
            Assert.True(PokemonGame.SelectGame(rom));
            Assert.Equal("IxbeLia test", PokemonGame.RomName);
            GbaMachine machine = Run(rom);
            Assert.True(DsEngine.DeSmuME.Installed);
            Assert.Equal(256, machine.FrameWidth);
            Assert.Equal(384, machine.FrameHeight);
            PokemonGame.Stop();
            PokemonGame.SetEngine(DsEngine.MelonDS);
        }
    }
}
