/*
 * Shows a speech bubble whose lines are typed out one character at a time, with pauses between
 * lines and between blocks of lines. FromTemplate turns the template's three lists of line blocks
 * into lists of strings, and Initialize must run afterwards to create the timers, the queue and
 * the bubble sprite before Update, UpdateBeingSilenced or Draw are called. Update loops through
 * the normal blocks forever. UpdateBeingSilenced plays the turned-off blocks once and then stops.
 * Both modes share LinesQueue, CharIndex, DisplayString and the three timers, and entering either
 * mode resets that shared state. Core.MonologueBlockIndex carries the current normal block between
 * FreezeTalking and the next normal entry.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Firewood;
using RainbowDataModel;
using System;

namespace Rainbow
{
    public class MonologueManager : GameObject, ITemplated<MonologueManager, MonologueManagerTemplate>, Firewood.ICloneable
    {
        /// <summary>
        /// Bubble image, built from the "AdLeft" texture region, and drawn behind the text.
        /// </summary>
        TextureQuad spriteBubble;
        Rectangle spriteRec;
        /// <summary>
        /// Wait between revealing two characters, reset after each one.
        /// </summary>
        GameTimer TimerLetterDelay;

        /// <summary>
        /// Each inner list is one block of lines, in template order. FromTemplate fills all three
        /// block lists.
        /// </summary>
        List<List<string>> NormalLineBlocks;
        List<List<string>> TurnedOffBlocks;
        List<List<string>> AngelLineBlocks;
        /// <summary>
        /// Lines of the current block still waiting to be typed. Both modes use this one queue.
        /// </summary>
        Queue<string> LinesQueue;

        /// <summary>
        /// Both entry flags start true. Entering one mode sets the other mode's flag, so switching
        /// modes reinitialises the shared queue, indexes and timers.
        /// </summary>
        bool isEnteringNormalMode = true;
        bool isEnteringSilenceMode = true;
        /// <summary>
        /// True while the current line is still being revealed. It goes false once the last
        /// character is shown, and the line then stays up for TimerTalkDelay.
        /// </summary>
        bool isTalking;

        string CurrentStringNormal;
        /// <summary>
        /// LineIndexNormal counts lines dequeued from the current normal block, and reaching the
        /// block's count triggers a move to the next block.
        /// </summary>
        int LineIndexNormal;
        int BlockIndexNormal;

        bool isAngelActive;
        bool isAngelLineInProgress;
        int BlockIndexAngel;
        
        string CurrentStringBeingSilenced;
        int LineIndexBeingSilenced;
        int BlockIndexBeingSilenced;
        /// <summary>
        /// Once true, UpdateBeingSilenced does nothing after its entry step. It is set after the
        /// last turned-off block, or early by SetAlreadySilenced.
        /// </summary>
        bool isBeingSilencedComplete;

        /// <summary>
        /// Position of the next character of the current line to reveal.
        /// </summary>
        int CharIndex;
        /// <summary>
        /// Text revealed so far. It is null until the first line starts, which keeps Draw from
        /// drawing anything.
        /// </summary>
        string DisplayString;
        Vector2 Position2D;

        /// <summary>
        /// TimerTalkDelay is the pause after a finished line. TimerBlockToBlockDelay gates all
        /// typing and drawing, and it restarts at each block boundary.
        /// </summary>
        GameTimer TimerTalkDelay;
        GameTimer TimerBlockToBlockDelay;

        string key;

        /// <summary>
        /// Requires NormalLineBlocks to have at least one block, otherwise indexing block 0 throws.
        /// The block timer's 1200000 duration is far longer than the 1000 that Update and
        /// FreezeTalking put into Remaining.
        /// </summary>
        public void Initialize()
        {
            TimerTalkDelay = new GameTimer();
            TimerTalkDelay.Duration = 3000;
            TimerLetterDelay = new GameTimer();
            TimerLetterDelay.Duration = 60;
            TimerBlockToBlockDelay = new GameTimer();

            TimerBlockToBlockDelay.Duration = 1200000;
            Position2D = new Vector2(340, 60);

            LinesQueue = new Queue<string>();
            // Pre-fills the queue with block 0. Update's first normal entry clears it and refills
            // it from Core.MonologueBlockIndex anyway.
            foreach (string s in NormalLineBlocks[0])
            {
                LinesQueue.Enqueue(s);
            }

            spriteBubble = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("AdLeft"));
            spriteBubble.FixedScaleDelta = 1;
            // The bubble's width and height come from the quad's Scale, truncated to int.
            spriteRec = new Rectangle(300, 45, (int)spriteBubble.Scale.X, (int)spriteBubble.Scale.Y);
        }

        public void SetNormalBlockIndex()
        {
            // Update's normal entry performs the same copy, so this only matters for code that
            // runs before that entry.
            BlockIndexNormal = Core.MonologueBlockIndex;
        }

        public void SetAlreadySilenced()
        {
            isBeingSilencedComplete = true;
        }

        /// <summary>
        /// On the first call, and after any silence mode, this reloads the queue from block
        /// Core.MonologueBlockIndex and starts its first line. After that, once the block timer is
        /// done, it reveals one character each time TimerLetterDelay finishes. When a line is
        /// complete it waits TimerTalkDelay, then starts the next line.
        /// </summary>
        public override void Update(GameTime time)
        {
            if (isEnteringNormalMode)
            {
                LinesQueue.Clear();
                foreach (string s in NormalLineBlocks[Core.MonologueBlockIndex])
                {
                    LinesQueue.Enqueue(s);
                }
                BlockIndexNormal = Core.MonologueBlockIndex;
                LineIndexNormal = 0;
                isTalking = false;
                isAngelActive = false;
                isAngelLineInProgress = false;
                // Runs with isTalking false and LineIndexNormal at 0, so unless the block is empty
                // it dequeues the block's first line and LineIndexNormal becomes 1.
                StartTalkingNormal();

                TimerBlockToBlockDelay.Duration = 1200000;
                TimerBlockToBlockDelay.Reset();
                // Setting Remaining after Reset shortens only this first wait to 1000, so the
                // first line shows sooner than later blocks do.
                TimerBlockToBlockDelay.Remaining = 1000;

                isEnteringNormalMode = false;
                isEnteringSilenceMode = true;
            }

            // Nothing types and Draw shows nothing until this timer is done.
            // AttemptFillNextLineQueueNormal restarts it at every block boundary, which creates
            // the gap between blocks.
            TimerBlockToBlockDelay.Update(time);
            if (TimerBlockToBlockDelay.IsDone)
            {
                if (isTalking)
                {
                    TimerLetterDelay.Update(time);
                    if (TimerLetterDelay.IsDone)
                    {
                        if (CharIndex < CurrentStringNormal.Length)
                        {
                            // An '@' in a line becomes a line break. For example, "Hi@there" is
                            // shown on two lines.
                            if (CurrentStringNormal[CharIndex].CompareTo('@') == 0)
                            {
                                DisplayString += "\r\n";
                            }
                            else
                            {
                                DisplayString += CurrentStringNormal[CharIndex];
                            }
                            CharIndex++;

                            // Each revealed character restarts the letter wait, so a 10-character
                            // line takes at least 10 letter delays.
                            TimerLetterDelay.Reset();
                        }
                        else
                        {
                            isTalking = false;
                        }
                    }
                }
                else
                {
                    TimerTalkDelay.Update(time);
                    if (TimerTalkDelay.IsDone)
                    {
                        // This may move on to the next block, which resets the block timer and
                        // hides the bubble until the timer runs out again.
                        StartTalkingNormal();
                        TimerTalkDelay.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same typing loop as Update, but over TurnedOffBlocks, always starting from
        /// block 0 with a 1000 block gap. Requires TurnedOffBlocks to have at least one block.
        /// </summary>
        public void UpdateBeingSilenced(GameTime time)
        {
            if (isEnteringSilenceMode)
            {
                LinesQueue.Clear();
                foreach (string s in TurnedOffBlocks[0])
                {
                    LinesQueue.Enqueue(s);
                }
                BlockIndexBeingSilenced = 0;
                LineIndexBeingSilenced = 0;
                isTalking = false;
                StartTalkingBeingSilenced();

                TimerBlockToBlockDelay.Duration = 1000;
                TimerBlockToBlockDelay.Reset();
         
                isEnteringSilenceMode = false;
                isEnteringNormalMode = true;
            }

            // When the last block finishes, AttemptFillNextLineQueueBeingSilenced marks
            // completion, and the following StartTalkingBeingSilenced clears DisplayString to "".
            // Since nothing advances after that, Draw shows nothing.
            if (!isBeingSilencedComplete)
            {
                TimerBlockToBlockDelay.Update(time);
                if (TimerBlockToBlockDelay.IsDone)
                {
                    if (isTalking)
                    {
                        TimerLetterDelay.Update(time);
                        if (TimerLetterDelay.IsDone)
                        {
                            if (CharIndex < CurrentStringBeingSilenced.Length)
                            {
                                if (CurrentStringBeingSilenced[CharIndex].CompareTo('@') == 0)
                                {
                                    DisplayString += "\r\n";
                                }
                                else
                                {
                                    DisplayString += CurrentStringBeingSilenced[CharIndex];
                                }
                                CharIndex++;

                                TimerLetterDelay.Reset();
                            }
                            else
                            {
                                isTalking = false;
                            }
                        }
                    }
                    else
                    {
                        TimerTalkDelay.Update(time);
                        if (TimerTalkDelay.IsDone)
                        {
                            StartTalkingBeingSilenced();
                            TimerTalkDelay.Reset();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws only after a line has started, the block timer is done and at least one character
        /// has been revealed. Calls go to Core.spriteBatch, so it must be used between that batch's
        /// Begin and End.
        /// </summary>
        public void Draw()
        {
            if (DisplayString != null)
            {
                if (TimerBlockToBlockDelay.IsDone && DisplayString != "")
                {
                    Core.spriteBatch.Draw(spriteBubble.Texture, spriteRec, spriteBubble.Region, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    Core.spriteBatch.DrawString(Core.font25, DisplayString, Position2D, Color.Black);
                }
            }
        }

        public void StartTalkingNormal()
        {
            AttemptFillNextLineQueueNormal();
            if (!isTalking)
            {
                isTalking = true;
                CurrentStringNormal = LinesQueue.Dequeue();
                CharIndex = 0;
                DisplayString = "";
                LineIndexNormal++;
            }
        }

        /// <summary>
        /// Works like StartTalkingNormal, but over the turned-off blocks and their own line index.
        /// </summary>
        public void StartTalkingBeingSilenced()
        {
            AttemptFillNextLineQueueBeingSilenced();
            if (!isTalking)
            {
                isTalking = true;
                CurrentStringBeingSilenced = LinesQueue.Dequeue();
                CharIndex = 0;
                DisplayString = "";
                LineIndexBeingSilenced++;
            }
        }

        /// <summary>
        /// Clears the shown text and sets a 1000 wait before typing resumes. Typing then restarts
        /// the current line from its first character. It also stores the current normal block in
        /// Core.MonologueBlockIndex, so the next normal entry restarts that block from its first
        /// line.
        /// </summary>
        public void FreezeTalking()
        {           
            CharIndex = 0;
            DisplayString = "";
            TimerBlockToBlockDelay.Remaining = 1000;

            Core.MonologueBlockIndex = BlockIndexNormal;
        }

        /// <summary>
        /// Moves to the next normal block when the current one has no lines left, wrapping after
        /// the last block. For example, with 3 blocks, index 2 goes back to 0. The new block's
        /// lines are appended to the queue and the block timer restarts.
        /// </summary>
        private void AttemptFillNextLineQueueNormal()
        {
            bool synchronizeAngelAndNormal = false;

            if (isAngelLineInProgress)
            {
                if (!isAngelActive || LineIndexNormal >= AngelLineBlocks[BlockIndexAngel].Count)
                {
                    synchronizeAngelAndNormal = true;
                }
            }
            if (!isAngelLineInProgress && LineIndexNormal >= NormalLineBlocks[BlockIndexNormal].Count)
            {
                synchronizeAngelAndNormal = true;
            }
           
            if (synchronizeAngelAndNormal)
            {
                {
                    isAngelLineInProgress = false;
                    if (BlockIndexNormal < NormalLineBlocks.Count - 1)
                    {
                        BlockIndexNormal++;
                    }
                    else
                    {
                        BlockIndexNormal = 0;
                    }

                    LineIndexNormal = 0;
                    foreach (string s in NormalLineBlocks[BlockIndexNormal])
                    {
                        LinesQueue.Enqueue(s);
                    }
                }

                TimerBlockToBlockDelay.Reset();
            }
        }

        /// <summary>
        /// Moves through the turned-off blocks like the normal version. Wrapping past the last
        /// block also marks the silenced monologue complete, after block 0's lines have been queued
        /// again.
        /// </summary>
        private void AttemptFillNextLineQueueBeingSilenced()
        {
            if (LineIndexBeingSilenced >= TurnedOffBlocks[BlockIndexBeingSilenced].Count)
            {
                if (BlockIndexBeingSilenced < TurnedOffBlocks.Count - 1)
                {
                    BlockIndexBeingSilenced++;
                }
                else
                {
                    BlockIndexBeingSilenced = 0;
                    isBeingSilencedComplete = true;
                }

                LineIndexBeingSilenced = 0;
                foreach (string s in TurnedOffBlocks[BlockIndexBeingSilenced])
                {
                    LinesQueue.Enqueue(s);
                }

                TimerBlockToBlockDelay.Reset();
            }
        }

        public void SetAngelStatus(bool angelStatus)
        {
            isAngelActive = false;
        }

        #region Clonable Implementation
        /// <summary>
        /// MemberwiseClone is shallow: the clone shares the block lists, the queue, the timers and
        /// the bubble sprite with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion

        #region FactoryStuff
        /// <summary>
        /// One static factory shared by all code, parameterised on this type and its template type.
        /// </summary>
        public static PersistentPrototypeFactory<MonologueManager, MonologueManagerTemplate> factory =
            new PersistentPrototypeFactory<MonologueManager, MonologueManagerTemplate>();

        /// <summary>
        /// Always throws NotSupportedException, so a manager cannot be turned back into a template.
        /// </summary>
        public MonologueManagerTemplate ToTemplate(string key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns a new instance with only the three block lists and the key set. Null template
        /// lists become empty lists. The caller must still run Initialize before using the
        /// instance.
        /// </summary>
        public MonologueManager FromTemplate(ContentManager content, MonologueManagerTemplate template)
        {
            //-------------------------------------------
            //Create the object instance.
            MonologueManager gameObject = new MonologueManager();
            //----------------------------------------------------------
            //Get Properties off of the template and set to this object.

            gameObject.NormalLineBlocks = new List<List<string>>();
            if (template.NormalLines != null)
            {
                foreach (MonologueBlockOfLinesInstance block in template.NormalLines)
                {
                    List<string> linesBlock = new List<string>();
                    // Keeps the line order from the template, and each MonologueLineInstance gives
                    // one string.
                    foreach (MonologueLineInstance line in block.Lines)
                    {
                        linesBlock.Add(line.Line);
                    }
                    gameObject.NormalLineBlocks.Add(linesBlock);
                }
            }

            gameObject.TurnedOffBlocks = new List<List<string>>();
            if (template.TurnedOffLines != null)
            {
                foreach (MonologueBlockOfLinesInstance block in template.TurnedOffLines)
                {
                    List<string> linesBlock = new List<string>();
                    foreach (MonologueLineInstance line in block.Lines)
                    {
                        linesBlock.Add(line.Line);
                    }
                    gameObject.TurnedOffBlocks.Add(linesBlock);
                }
            }

            gameObject.AngelLineBlocks = new List<List<string>>();
            if (template.AngelLines != null)
            {
                foreach (MonologueBlockOfLinesInstance block in template.AngelLines)
                {
                    List<string> linesBlock = new List<string>();
                    foreach (MonologueLineInstance line in block.Lines)
                    {
                        linesBlock.Add(line.Line);
                    }
                    gameObject.AngelLineBlocks.Add(linesBlock);
                }
            }

            //-------------------------------------------
            //Keep track of the key
            gameObject.key = template.Key;
            // The key is copied last and is exposed read-only through Key.
            return gameObject;
        }
        
        public string Key
        {
            get { return key; }
        }
        #endregion
    }
}
