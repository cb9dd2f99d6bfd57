/*
 * Drives Game1 through reflection to check its start-up, HUD, jumping, gravity, scrolling blocks,
 * wobble, missile and game over. Each test queues its work onto one long-lived thread, where a
 * game is built and runs its first frame. The test then calls the private Draw method with a
 * chosen elapsed time and reads or sets private fields. Drawn output is checked by rendering a
 * frame off-screen and comparing pixels. Tests run one at a time because they share that thread
 * and MonoGame's static keyboard and media player state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ToiletTrouble.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Reaches the private instance members of Game1, and the private exit flag that Game
        /// holds.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        // MonoGame keeps to the first thread that uses it, so every game of these tests runs on that one thread.
        static readonly BlockingCollection<Action> GameThread = new BlockingCollection<Action>();

        /// <summary>
        /// The thread is a background thread, so the never-ending wait on the queue does not keep
        /// the test process alive.
        /// </summary>
        static JobTests() => new Thread(() => { foreach (var work in GameThread.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();

        // Starts a game as Program does and runs its first frame, then the test.
        static void Play(Action<Game1> test)
        {
            // The test's exception is handed back through this task, so GetResult rethrows it on
            // the calling thread and xUnit reports the failure there.
            var done = new TaskCompletionSource();
            GameThread.Add(() =>
            {
                try
                {
                    // The game is disposed after each test, even a failing one, so no window or
                    // device outlives it.
                    using var game = new Game1();
                    game.RunOneFrame();
                    test(game);
                    done.SetResult();
                }
                catch (Exception e) { done.SetException(e); }
            });
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// GetField returns null for a name Game1 lacks, so a misspelt field surfaces as a
        /// NullReferenceException.
        /// </summary>
        static T Get<T>(Game1 game, string field) => (T)typeof(Game1).GetField(field, Private).GetValue(game);

        static void Set(Game1 game, string field, object value) => typeof(Game1).GetField(field, Private).SetValue(game, value);

        // One pass of Game1.Draw, where all of the game's per-frame work is done.
        static void Frame(Game1 game, double seconds = 0) =>
            typeof(Game1).GetMethod("Draw", Private).Invoke(game, new object[] { new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(seconds)) });

        /// <summary>
        /// Pixels come back row by row, so the pixel at (x, y) is at index y * 1024 + x.
        /// </summary>
        static Color[] Shot(Game1 game, Action draw)
        {
            using var target = new RenderTarget2D(game.GraphicsDevice, 1024, 768);
            game.GraphicsDevice.SetRenderTarget(target);
            draw();
            // Restores drawing to the window before the target is read back and disposed.
            game.GraphicsDevice.SetRenderTarget(null);
            var pixels = new Color[1024 * 768];
            target.GetData(pixels);
            return pixels;
        }

        [Fact]
        public void StartOpensTheWindowLoadsContentAndLoopsTheSong() => Play(game =>
        {
            Assert.Equal(new Point(1024, 768), game.Window.ClientBounds.Size);
            Assert.True(game.IsMouseVisible);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Assert.True(MediaPlayer.IsRepeating);
            Assert.Equal("Ghostpocalypse - 7 Master", MediaPlayer.Queue.ActiveSong.Name);
        });

        [Fact]
        public void HudShowsTimeTitleScoreAndHints() => Play(game =>
        {
            var font = Get<SpriteFont>(game, "font");
            var hud = new (string Text, Vector2 Place, Color Colour)[]
            {
                ("Time: 00:00:01", Vector2.Zero, Color.Red),
                ("Toilet Trouble 2", new Vector2(10, 40), Color.Yellow),
                ("Score" + Get<int>(game, "toiletScore"), new Vector2(512, 0), Color.Green),
                ("press Space to Jump....", new Vector2(5, 700), Color.Blue),
                ("Go on blocks to get points++!", new Vector2(512, 700), Color.Purple),
                ("AVOID THE MISSILE.", new Vector2(512, 650), Color.Purple),
            };
            var shown = Shot(game, () => Frame(game));
            using var batch = new SpriteBatch(game.GraphicsDevice);
            var wanted = Shot(game, () =>
            {
                game.GraphicsDevice.Clear(Color.SlateGray);
                batch.Begin();
                foreach (var line in hud) batch.DrawString(font, line.Text, line.Place, line.Colour);
                batch.End();
            });
            foreach (var line in hud)
            {
                // Only pixels inside each text's measured box are compared, so anything else the
                // frame draws outside those boxes cannot fail the test.
                var box = new Rectangle(line.Place.ToPoint(), font.MeasureString(line.Text).ToPoint());
                for (int y = box.Top; y < box.Bottom; y++)
                    Assert.Equal(wanted.Skip(y * 1024 + box.Left).Take(box.Width), shown.Skip(y * 1024 + box.Left).Take(box.Width));
            }
        });

        [Fact]
        public void HoldingSpaceSetsUpwardVelocity() => Play(game =>
        {
            var setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);
            // SetKeys is a non-public Keyboard method that fakes the pressed keys for the next
            // state read.
            setKeys.Invoke(null, new object[] { new List<Keys> { Keys.Space } });
            Frame(game, 0.1);
            // Releases Space again, since keyboard state is static and would leak into later
            // tests.
            setKeys.Invoke(null, new object[] { new List<Keys>() });
            Assert.Equal(300f, Get<float>(game, "toiletVelocity"), 3);
        });

        [Fact]
        public void GravityMovesTheAirborneToiletAndTheGroundCostsAPoint() => Play(game =>
        {
            Set(game, "toiletHeight", 300f);
            Set(game, "toiletVelocity", 100f);
            Frame(game, 0.1);
            // The expected values fit a step of velocity times time, 300 + 100 × 0.1 = 310, while
            // the velocity falls by 100 over 0.1 s.
            Assert.Equal(310f, Get<float>(game, "toiletHeight"), 3);
            Assert.Equal(0f, Get<float>(game, "toiletVelocity"), 3);

            int score = Get<int>(game, "toiletScore");
            // A height of 128 counts as the ground: the toilet stays there and one point is lost.
            Set(game, "toiletHeight", 128f);
            Frame(game, 0.1);
            Assert.Equal(128f, Get<float>(game, "toiletHeight"));
            Assert.Equal(score - 1, Get<int>(game, "toiletScore"));
        });

        [Fact]
        public void BlocksScrollGivePointsAndRefillTheNextSlot() => Play(game =>
        {
            // The array is shared with the game, so writing its elements moves the game's own
            // blocks.
            var blocks = Get<Rectangle[]>(game, "blocks");
            int firstX = blocks[0].X;
            blocks[1] = new Rectangle(50, 600, 200, 100);
            Set(game, "toiletHeight", 200f);
            int score = Get<int>(game, "toiletScore");
            Frame(game);
            // One frame moves every block 7 pixels left, so block 1 goes from 50 to 43.
            Assert.Equal(new[] { firstX - 7, 43 }, new[] { blocks[0].X, blocks[1].X });
            Assert.Equal(score + 1, Get<int>(game, "toiletScore"));
            Assert.Equal(2f, Get<float>(game, "toiletVelocity"));

            // With the counter on the last slot and block 4 near the left edge, the next refill
            // wraps to slot 0 at the right edge.
            Set(game, "blockCounter", 4);
            blocks[4].X = 5;
            Frame(game);
            Assert.Equal(0, Get<int>(game, "blockCounter"));
            Assert.Equal(1024, blocks[0].X);
            Assert.InRange(blocks[0].Y, 256, 511);
        });

        [Fact]
        public void ToiletWobblesAndIsDrawnAtHalfScale() => Play(game =>
        {
            var timers = Enumerable.Range(0, 200).Select(_ => { Frame(game); return (int)Get<byte>(game, "toiletRotateTimer"); }).ToArray();
            // Each frame moves the timer by exactly one between 0 and 63, so it swings back and
            // forth.
            Assert.Equal(new[] { 0, 63 }, new[] { timers.Min(), timers.Max() });
            Assert.All(timers.Zip(timers.Skip(1)), pair => Assert.Equal(1, Math.Abs(pair.First - pair.Second)));

            Set(game, "toiletHeight", 400f);
            var pixels = Shot(game, () => Frame(game));
            // Height 400 puts the toilet on row 768 − 400 = 368. At half scale it covers x = 100
            // but not x = 200.
            Assert.Equal(new[] { Color.White, Color.SlateGray }, new[] { pixels[368 * 1024 + 100], pixels[368 * 1024 + 200] });
        });

        [Fact]
        public void MissileComesAfterTheWaitFliesLeftAndLeavesTheScreen() => Play(game =>
        {
            Set(game, "missileTimer", 0);
            // Frames 1 to 299 leave the missile waiting; the next frame launches it just off the
            // right edge.
            for (int i = 1; i < 300; i++) Frame(game);
            Assert.False(Get<bool>(game, "missileActive"));
            Frame(game);
            Assert.Equal(1088, Get<int>(game, "missileX"));
            int missileY = Get<int>(game, "missileY");
            Assert.InRange(missileY, 768 - 256 - 10, 768 - 256 + 10);

            for (int i = 0; i < 10; i++) Frame(game);
            // Eleven frames at 14 pixels take x from 1088 to 934. The drawn frame shows the
            // missile at 948, where it stood before that frame's step.
            Assert.Equal(Color.White, Shot(game, () => Frame(game))[missileY * 1024 + 948]);
            Assert.Equal(934, Get<int>(game, "missileX"));

            // Off-screen the missile stays active for one more frame, then resets its timer and
            // draws a new wait.
            Set(game, "missileX", -50);
            Frame(game);
            Assert.True(Get<bool>(game, "missileActive"));
            Frame(game);
            Assert.False(Get<bool>(game, "missileActive"));
            Assert.Equal(1, Get<int>(game, "missileTimer"));
            Assert.InRange(Get<int>(game, "missileTargetTime"), 180, 599);
        });

        [Fact]
        public void MissileHitStopsTheMusicShowsTheLossAndExits() => Play(game =>
        {
            Set(game, "missileActive", true);
            Set(game, "missileX", 114);
            // Puts the missile on the toilet's screen row, 768 minus its height, so this frame
            // counts as a hit.
            Set(game, "missileY", 768 - (int)Get<float>(game, "toiletHeight"));
            var music = MediaState.Playing;
            var returned = new ManualResetEventSlim();
            Task.Run(() =>
            {
                Thread.Sleep(1000);
                music = MediaPlayer.State;
                // The loss message box has an empty title, which is what this search matches.
                // Return is pressed every half second until Draw comes back.
                do Process.Start("xdotool", "search --onlyvisible --name ^$ key --window %@ Return").WaitForExit();
                while (!returned.Wait(500));
            });
            var clock = Stopwatch.StartNew();
            Frame(game);
            returned.Set();
            // Draw only returns once the box is closed, which the one-second delay proves.
            Assert.True(clock.ElapsedMilliseconds >= 1000);
            Assert.Equal(MediaState.Stopped, music);
            // Game1 ends the game through Exit, which sets this flag in the base class.
            Assert.True((bool)typeof(Game).GetField("_shouldExit", Private).GetValue(game));
        });
    }
}
