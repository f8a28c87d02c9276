/*
 * A static, process-wide log of one battle that collects two timestamped lists: button presses or
 * releases, and battle events (money spent, land blasted, structure destroyed). Every entry is
 * stamped with the recording clock, which StartRecording zeroes and UpdateRecording advances.
 * Playback keeps a separate clock that InitPlayback zeroes, and IsDonePlaying and GetLeftStick
 * read it. ShutdownPlayback zeroes both clocks and empties both lists, so nothing carries into the
 * next battle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class BattleRecorder
    {
        public class InputEvent
        {
            public float time;
            public InputDevice index;
            public Buttons button;
            public bool up;
            public bool handled;
        }
        public class Event
        {
            public enum Type
            {
                MoneySpent,
                LandBlasted,
                StructureDestroyed
            }
            public int attacker;
            public int victim;
            public float time;
            public Type type;

            public float amount;

            public Event(Type t, int a, int v)
            {
                type = t;
                attacker = a;
                victim = v;
            }
        }
        /// <summary>
        /// Both lists are shared by every caller and only emptied through Clear, which
        /// ShutdownPlayback also calls.
        /// </summary>
        public static List<InputEvent> inputEvents = new List<InputEvent>();
        public static List<Event> battleEvents = new List<Event>();
        static Event nextEvent;
        /// <summary>
        /// The event takes the recording clock at the moment of the call, so times in battleEvents
        /// follow call order while the clock only grows through UpdateRecording.
        /// </summary>
        static void AddEvent(Event e)
        {
            e.time = totalRecordingTime;
            battleEvents.Add(e);
        }
        /// <summary>
        /// The handled flag starts false here, and InitPlayback sets it back to false before each
        /// replay.
        /// </summary>
        public static void AddInputEvent(Buttons b, InputDevice index, bool up)
        {
            InputEvent i = new InputEvent();
            i.button = b;
            i.index = index;
            i.up = up;
            i.time = totalRecordingTime;
            inputEvents.Add(i);
        }

        public static void AddStructureDestroyed(Structure s, int attacker, int victim)
        {
            Event e = new Event(Event.Type.StructureDestroyed, attacker, victim);
            AddEvent(e);
        }
        /// <summary>
        /// Blasts have no victim, so the victim id is stored as -1.
        /// </summary>
        public static void AddLandBlasted(Vector2 position, float radius, int attacker)
        {
            Event e = new Event(Event.Type.LandBlasted, attacker, -1);
            AddEvent(e);
        }
        /// <summary>
        /// Only MoneySpent events carry an amount; the other event kinds leave it at 0.
        /// </summary>
        public static void AddMoneySpent(float amount, int attacker)
        {
            Event e = new Event(Event.Type.MoneySpent, attacker, -1);
            e.amount = amount;
            AddEvent(e);
        }

        /// <summary>
        /// Empties both lists but leaves both clocks unchanged.
        /// </summary>
        internal static void Clear()
        {
            battleEvents.Clear();
            inputEvents.Clear();
        }

        static float totalTime = 0;

        /// <summary>
        /// Keeps the recorded data and only rewinds it: every input is marked unhandled again and
        /// the playback clock returns to 0.
        /// </summary>
        internal static void InitPlayback()
        {
            for (int i = 0; i < inputEvents.Count; i++)
                inputEvents[i].handled = false;
            totalTime = 0;
        }
        internal static void ShutdownPlayback()
        {
            totalTime = 0;
            totalRecordingTime = 0;
            Clear();
        }

        internal static void UpdatePlayback(float delta)
        {
        }
        /// <summary>
        /// One player's left-stick history, stored as time intervals that each hold a fixed
        /// direction; the list starts with room for 2000 marks.
        /// </summary>
        private class AnalogInputRecord
        {
            public class StickMark
            {
                public Vector2 dir;
                public float startTime;
                public float endTime;
            }
            public List<StickMark> leftStick = new List<StickMark>(2000);
        }

        /// <summary>
        /// Indexed by PlayerIndex cast to int, so only PlayerIndex.One and Two fit; an empty slot
        /// is null and reads as no input.
        /// </summary>
        static private AnalogInputRecord[] analogInput = new AnalogInputRecord[2];
        static float totalRecordingTime;
        /// <summary>
        /// Scans the marks in order and returns the first whose inclusive start–end range covers
        /// the playback clock; with marks [0,1] and [1,2] at time 1 the first wins, and no match
        /// gives zero.
        /// </summary>
        public static Vector2 GetLeftStick(PlayerIndex index)
        {
            if (analogInput[(int)index] == null)
                return Vector2.Zero;
            for (int i = 0; i < analogInput[(int)index].leftStick.Count; i++)
            {
                if (analogInput[(int)index].leftStick[i].startTime <= totalTime &&
                    analogInput[(int)index].leftStick[i].endTime >= totalTime) 
                    return analogInput[(int)index].leftStick[i].dir;
            }

            return Vector2.Zero;
        }




        internal static float GetCurrRecordingTime()
        {
            return totalRecordingTime;
        }

        internal static void UpdateRecording(float delta)
        {
            totalRecordingTime += delta;
        }

        internal static void StartRecording()
        {
            totalRecordingTime = 0;
        }

        /// <summary>
        /// Strictly greater: with a 10-second recording, playback time 10 is not yet done and 10.01
        /// is.
        /// </summary>
        internal static bool IsDonePlaying()
        {
            if (totalTime > totalRecordingTime)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        internal static List<Event> GetBattleEvents()
        {
            return battleEvents;
        }

        internal static float GetTotalRecordingTime()
        {
            return totalRecordingTime;
        }
    }
}
