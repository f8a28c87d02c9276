/*
 * Queues timed lines of text and shows them through Writer one at a time. Callers add lines
 * relative to the script's running clock and keep the returned Line to poll with IsLineDone.
 * Update, called each frame, starts the first due line in the list when no line is on screen,
 * marks lines done when Writer reports them finished, and sets Done once every line has finished.
 * SubmitButton passes a press on to Writer and frees the slot for the next line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Fly;

namespace Fly
{
    /// <summary>
    /// A list of pieces of text to display over time. For example, you can pop up lists of tutorial
    /// information or dialogue as the necessary things happen.
    /// </summary>
    class InGameScript
    {
        public class Line
        {
            public Line() { }
            public Line(float startTime, string textToSpeak)
            {
                time = startTime;
                text = textToSpeak;
            }

            public string text;
            public bool pauseOnDone = false;
            /// <summary>
            /// Start time on the script clock; at -1 the line is never started.
            /// </summary>
            public float time = -1;
            /// <summary>
            /// Writer handle; it stays -1 until the line has been handed to Writer.
            /// </summary>
            public int writerID = -1;
            public bool Done = false;
            public string portrait = null;

            public float flip = 1;
        }

        public bool IsLineDone(Line l)
        {
            return (l != null && l.Done);
        }

        public Line AddLineAtCurrTime(float timeOffset, string text)
        {
            return AddLineAtCurrTime(timeOffset, text, false, null, 1);
        }

        public Line AddLineAtCurrTime(float timeOffset, string text, bool pauseOnButton)
        {
            return AddLineAtCurrTime(timeOffset, text, pauseOnButton, null, 1);
        }

        public Line AddLineAtCurrTime(float timeOffset, string text, bool pauseOnButton, string portrait)
        {
            return AddLineAtCurrTime(timeOffset, text, pauseOnButton, portrait, 1);
        }

        public Line AddLineAtCurrTime(float timeOffset, string text, bool pauseOnButton, string portrait, float flip)
        {
            // Clears done so a script that had finished waits again for this new line.
            done = false;
            // Start time is relative to the clock; an offset of 0 starts the line on a later
            // Update, since Update needs the clock to be strictly past it.
            Line l = new Line(CurrTime + timeOffset, text);
            l.pauseOnDone = pauseOnButton;

            l.portrait = portrait;

            l.flip = flip;
            lines.Add(l);

            return l;
        }

        public List<Line> lines = new List<Line>();

        public bool Done { get { return done;} }

        bool done = false;

        Line currLine = null;

        float totalTime = 0;
        public void Update(float delta)
        {
            int numComplete = 0;
            done = false;

            totalTime += delta;

            for (int i = 0; i < lines.Count; i++)
            {
                // Only lines whose time has passed are handled, in list order, so lines due
                // together start in the order they were added.
                if (totalTime > lines[i].time && lines[i].time != -1)
                {
                    // Only one line is written at a time: a due line starts only when no line is
                    // current, and a pausing line waits for the X button.
                    if (lines[i].writerID == -1 && currLine == null)
                    {
                        Buttons buttonToWait = 0;

                        if (lines[i].pauseOnDone)
                        {
                            buttonToWait = Buttons.X;
                        }

                        lines[i].writerID = Writer.Write(lines[i].text, 0.035f, new Vector2(0, -120), 2, -1, Color.LightYellow, buttonToWait,
                            lines[i].portrait, lines[i].flip);

                        SoundMgr.PlaySound("Sound/textbubble");
                        currLine = lines[i];
                    }
                    else
                    {
                        // Lines still waiting for their turn also land here with writerID -1; the
                        // inner check keeps them from being marked done or counted.
                        if (Writer.IsDone(lines[i].writerID))
                        {
                            if (lines[i].writerID != -1)
                            {
                                lines[i].Done = true;
                                if (lines[i] == currLine)
                                    currLine = null;

                                numComplete++;
                            }
                        }
                    }
                }
            }

            // Done needs every line to have finished; an empty list also counts as done, since 0
            // equals 0.
            if (numComplete == lines.Count)
            {
                done = true;
            }
        }

        public void Shutdown()
        {
            // Stops each line's writer, then clears the list and the current line; totalTime is
            // kept, so later lines are timed on the same clock.
            for (int i = 0; i < lines.Count; i++)
            {
                Writer.Stop(lines[i].writerID);
            }
            lines.Clear();
            currLine = null;
        }

        public float CurrTime { get { return totalTime; } }

        internal bool SubmitButton(Buttons buttons)
        {
            // X is forwarded to Writer whatever button was passed in; when Writer returns true,
            // the current line is released so Update can start the next one.
            bool retry = Writer.SubmitButton(Buttons.X);

            if (retry)
                currLine = null;

            return retry;
        }
    }
}
