// Stand-in for the console's GamerServices (sign-in, storefront and message boxes), which MonoGame
// does not have. Only the members the game calls are here. Nothing is ever bought: IsTrialMode
// answers true, and only a test's own call may change it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public static class Guide
    {
        /// <summary>True: the stand-in storefront never sells the full game.</summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>True only while a stand-in message box is being shown.</summary>
        public static bool IsVisible { get; private set; }

        /// <summary>Signs a local profile in on the first connected pad that has nobody signed in.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (int i = 0; i < 4 && paneCount > 0; i++)
            {
                PlayerIndex pad = (PlayerIndex)i;
                if (Gamer.SignedInGamers[pad] == null && GamePad.GetState(pad).IsConnected)
                {
                    Gamer.SignedInGamers.SignIn(pad);
                    paneCount--;
                }
            }
        }

        /// <summary>Shows nothing; nothing is ever bought.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: the full game is not for sale here.");
        }

        /// <summary>Writes the message to the console and answers with the first button.</summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text + " [" + string.Join(", ", buttons) + "]");
            IAsyncResult result = Task.FromResult<int?>(buttons.Any() ? 0 : (int?)null);
            IsVisible = true;
            try
            {
                if (callback != null)
                    callback(result);
            }
            finally
            {
                IsVisible = false;
            }
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<int?>)result).Result;
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();

        /// <summary>No local profile is ever signed out here, so this never fires.</summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut { add { } remove { } }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>The local profiles signed in, one slot a pad; an empty slot reads null.</summary>
    public class SignedInGamerCollection
    {
        private readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index] { get { return gamers[(int)index]; } }

        internal void SignIn(PlayerIndex pad)
        {
            gamers[(int)pad] = new SignedInGamer();
        }
    }
}
