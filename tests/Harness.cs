using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OverscanSniperHD.Tests
{
    /// <summary>
    /// Runs the real Game1 with Game.Run and steps a test script once an update, after the game's
    /// own Update. A script yields null to wait one update, or another script to run it first.
    /// MonoGame keeps to the thread that first used it, so every game runs on one thread.
    /// </summary>
    internal static class Harness
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Harness()
        {
            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs the script to its end, or, where the game is to quit by itself, until it does.
        /// </summary>
        public static void Run(int pads, Func<Game1, VirtualGamePad[], IEnumerable<object>> script, bool quits = false)
        {
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        Guide.IsTrialMode = true;
                        Guide.IsVisible = false;
                        for (int i = 0; i < 4; i++)
                            Gamer.SignedInGamers[(PlayerIndex)i] = null;
                        var game = new Game1();
                        try
                        {
                            var attached = new VirtualGamePad[pads];
                            for (int i = 0; i < pads; i++)
                                attached[i] = new VirtualGamePad();
                            var driver = new Driver(game, Start(attached, script(game, attached)));
                            game.Components.Add(driver);
                            game.Run();
                            if (driver.Failure != null)
                                ExceptionDispatchInfo.Capture(driver.Failure).Throw();
                            Assert.True(driver.Finished != quits, quits ? "the game did not quit" : "the game stopped before the script ended");
                        }
                        finally
                        {
                            game.Dispose();
                            // A disposed game leaves MonoGame's sound marked as started though it
                            // is shut down, and its GL context queued for deletion on a display
                            // that is gone: the next game in this process would fail on both.
                            var soundState = typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);
                            soundState.SetValue(null, Enum.ToObject(soundState.FieldType, 0));
                            ((IList)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        // A press in the first updates can be lost while the window takes focus.
        private static IEnumerable<object> Start(VirtualGamePad[] pads, IEnumerable<object> script)
        {
            if (pads.Length > 0)
            {
                yield return Until(() => GamePad.GetState((PlayerIndex)(pads.Length - 1)).IsConnected);
                for (int i = 0; i < 10; i++)
                    yield return null;
            }
            yield return script;
        }

        public static IEnumerable<object> Until(Func<bool> condition, int updates = 600)
        {
            for (int i = 0; !condition(); i++)
            {
                if (i == updates)
                    throw new TimeoutException("the condition did not come true in " + updates + " updates");
                yield return null;
            }
        }

        /// <summary>
        /// Presses a button until the game has seen it down, then releases it until the game has
        /// seen it up. The script goes on in the update that sees it up.
        /// </summary>
        public static IEnumerable<object> Tap(VirtualGamePad pad, int index, Buttons button)
        {
            yield return Hold(pad, index, button);
            pad.Release(button);
            yield return Until(() => GamePad.GetState((PlayerIndex)index).IsButtonUp(button));
        }

        /// <summary>Presses a button; the script goes on in the update that first sees it down.</summary>
        public static IEnumerable<object> Hold(VirtualGamePad pad, int index, Buttons button)
        {
            pad.Press(button);
            return Until(() => GamePad.GetState((PlayerIndex)index).IsButtonDown(button));
        }

        /// <summary>Taps a button on the first pad, and the game is to be in the given state after.</summary>
        public static IEnumerable<object> Press(Game1 game, VirtualGamePad pad, Buttons button, Game1.GameState expected)
        {
            yield return Tap(pad, 0, button);
            Assert.Equal(expected, State(game));
        }

        /// <summary>Takes control with A on the first pad, as a player does on the start screen.</summary>
        public static IEnumerable<object> Enter(Game1 game, VirtualGamePad pad)
        {
            return Press(game, pad, Buttons.A, Game1.GameState.MainGame);
        }

        /// <summary>Whether a cue of this name is playing; a cue plays on for a while after it starts.</summary>
        public static bool Playing(string cue)
        {
            var audio = (AudioEngine)typeof(Game1).GetField("audio", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            return Field<List<Cue>>(audio, "ActiveCues").Exists(c => c.Name == cue);
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static Game1.GameState State(Game1 game)
        {
            return Field<Game1.GameState>(game, "state");
        }

        private sealed class Driver : GameComponent
        {
            private readonly Stack<IEnumerator<object>> scripts = new Stack<IEnumerator<object>>();

            public Exception Failure;
            public bool Finished;

            public Driver(Game game, IEnumerable<object> script)
                : base(game)
            {
                scripts.Push(script.GetEnumerator());
            }

            public override void Update(GameTime gameTime)
            {
                try
                {
                    while (scripts.Count > 0)
                    {
                        if (!scripts.Peek().MoveNext())
                            scripts.Pop();
                        else if (scripts.Peek().Current is IEnumerable<object> inner)
                            scripts.Push(inner.GetEnumerator());
                        else
                            return;
                    }
                    Finished = true;
                }
                catch (Exception e)
                {
                    Failure = e;
                    scripts.Clear();
                }
                Game.Exit();
            }
        }
    }
}
