using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Firewood;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Rainbow;
using StateMachines;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rainbow.Tests
{
    /// <summary>
    /// The real game, started as Program starts it, running its own loop on a thread of its own
    /// under Xvfb. Tests hand work to that thread between frames and drive it with an SDL virtual
    /// gamepad, read by the game as a connected pad. The game keeps static state, so one process
    /// holds one game: every test that needs it is in the "Game" collection.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public static readonly string SaveDir = Path.Combine(Path.GetTempPath(), "rainbow-tests-" + Environment.ProcessId);
        private readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();
        private readonly Thread thread;
        private Exception failure;
        private IntPtr pad;
        private AttachVirtual attachVirtual;
        private JoystickOpen joystickOpen;
        private SetButton setButton;
        private SetAxis setAxis;

        delegate int AttachVirtual(int type, int naxes, int nbuttons, int nhats);
        delegate IntPtr JoystickOpen(int index);
        delegate int SetButton(IntPtr joy, int button, byte value);
        delegate int SetAxis(IntPtr joy, int axis, short value);

        public Core Game { get; private set; }

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("RAINBOW_SAVE_DIR", SaveDir);
            var started = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                try
                {
                    Game = new Core();
                    Game.Components.Add(new Pump(Game, work));
                    started.Set();
                    Game.Run();
                }
                catch (Exception e)
                {
                    failure = e;
                    started.Set();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            started.Wait();
            Do(() => pad = AttachPad());
            WaitUntil(() => GameState == "MainMenu", 30);
        }

        /// <summary>Runs the action on the game's thread after the next Update and waits for it.</summary>
        public T Do<T>(Func<T> action)
        {
            if (Thread.CurrentThread == thread)
                return action();
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Enqueue(() =>
            {
                try { result = action(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            while (!done.Wait(100))
            {
                if (failure != null || !thread.IsAlive)
                    throw new InvalidOperationException("The game stopped.", failure);
            }
            if (error != null)
                throw new InvalidOperationException("Failed on the game thread.", error);
            return result;
        }

        public void Do(Action action)
        {
            Do<object>(() => { action(); return null; });
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Do(() => { });
        }

        public void WaitUntil(Func<bool> condition, double seconds = 15)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Do(condition))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Timed out in state " + GameState + "/" + LevelState);
            }
        }

        public GameFlow Flow { get { return (GameFlow)Game.gameFlowSM.StateObject; } }

        public string GameState { get { return Do(() => StateName(Game.gameFlowSM)); } }

        /// <summary>The LevelFlow state while a level runs, else null.</summary>
        public string LevelState
        {
            get { return Do(() => GameState == "Level" ? StateName(Field<StateMachine>(Flow, "levelFlow")) : null); }
        }

        public LevelFlow Level { get { return Do(() => Field<LevelFlow>(Flow, "levelState")); } }

        /// <summary>
        /// Brings the game back to the main menu with its buttons in, from wherever a test left it:
        /// a level is told to leave for the menu, a sub-screen takes the way back it already has.
        /// </summary>
        public void ToMainMenu()
        {
            WaitUntil(() =>
            {
                string state = StateName(Game.gameFlowSM);
                if (state == "Level")
                    Field<LevelFlow>(Flow, "levelState").IsMainMenu = true;
                else if (state == "ResetChallengesConfirmation")
                    SetField(Flow, "goToChallengePostReset", true);
                else if (state != "MainMenu")
                    SetField(Flow, "goToMainMenu", true);
                return state == "MainMenu";
            });
            if (Do(() => Core.isWaitingForInput))
            {
                Tap(Start);
                WaitUntil(() => !Core.isWaitingForInput);
            }
            WaitUntil(() => Field<UIButton>(Flow, "quitButton").transitionTimer.IsDone);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
        }

        public static void SetField(object owner, string name, object value)
        {
            owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(owner, value);
        }

        /// <summary>The volume of one of SoundManager's loop instances, from the named table.</summary>
        public static float LoopVolume(string table, string name)
        {
            var loops = (Dictionary<string, SoundEffectInstance>)typeof(SoundManager).GetField(table, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return loops[name].Volume;
        }

        private static string StateName(StateMachine machine)
        {
            return machine == null ? null : Field<StateNode>(machine, "currentNode").Name;
        }

        // SDL game-controller button numbers
        public const int A = 0, B = 1, X = 2, Y = 3, Start = 6;

        public void Press(int button) { Set(pad, button, true); }

        public void Release(int button) { Set(pad, button, false); }

        public void Tap(int button) { Press(button); Release(button); }

        /// <summary>Pushes the left stick (y up is +1) for a few frames, then lets it go.</summary>
        public void Flick(float x, float y)
        {
            Do(() => { setAxis(pad, 0, (short)(32767 * x)); setAxis(pad, 1, (short)(-32767 * y)); });
            Frames(3);
            Do(() => { setAxis(pad, 0, 0); setAxis(pad, 1, 0); });
            Frames(3);
        }

        /// <summary>Plugs in one more virtual pad; the game reads it as the next free player.</summary>
        public IntPtr AttachPad()
        {
            if (setButton == null)
            {
                string path = File.ReadAllLines("/proc/self/maps").Select(l => l.Split(' ').Last()).First(p => p.Contains("libSDL2"));
                IntPtr lib = NativeLibrary.Load(path);
                T F<T>(string name) { return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(lib, name)); }
                attachVirtual = F<AttachVirtual>("SDL_JoystickAttachVirtual");
                joystickOpen = F<JoystickOpen>("SDL_JoystickOpen");
                setButton = F<SetButton>("SDL_JoystickSetVirtualButton");
                setAxis = F<SetAxis>("SDL_JoystickSetVirtualAxis");
            }
            return Do(() => joystickOpen(attachVirtual(1, 6, 15, 1)));
        }

        /// <summary>Presses or lets go a button on a pad from AttachPad.</summary>
        public void Set(IntPtr other, int button, bool down) { Do(() => setButton(other, button, (byte)(down ? 1 : 0))); Frames(3); }

        public void Dispose()
        {
            work.Enqueue(() => Game.Exit());
            thread.Join(5000);
            try { Directory.Delete(SaveDir, true); } catch (IOException) { }
        }

        private sealed class Pump : GameComponent
        {
            private readonly ConcurrentQueue<Action> work;

            public Pump(Game game, ConcurrentQueue<Action> work) : base(game)
            {
                this.work = work;
            }

            public override void Update(GameTime gameTime)
            {
                Action action;
                if (work.TryDequeue(out action))
                    action();
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
