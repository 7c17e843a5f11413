/*
 * One permanent or timed value in an entity's metadata history, holding the value, the turn and
 * player that set it, and how long it lasts. The two Try methods convert the stored object when it
 * is read, log any failure and report it as false, which the entity's readers turn into an empty
 * result.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel;

namespace MatchLogic
{
    public class MetaData    {
        [JsonProperty]
        public int turnApplied;
        [JsonProperty]
        public bool appliedByPlayer1;
        [JsonProperty]
        public object value;

        /// <summary>
        /// Non-string values go through Convert.ChangeType; on failure the out value stays null and
        /// the error is logged.
        /// </summary>
        public bool TryGetStringValue(out string stringValue)
        {
            stringValue = null;

            try
            {
                if (value is string)
                {
                    stringValue = (string)value;
                }
                else
                {
                    stringValue = (string)Convert.ChangeType(value, typeof(string));
                }
            }
            catch (Exception e)
            {
                PelnetorServiceLogger.Log("Unable to convert meta data to string. " + e.Message, PelnetorServiceLogger.LogLevel.ERROR);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Boxed ints are unboxed directly; anything else goes through Convert.ChangeType, which
        /// covers numbers such as a long read back from JSON into object. On failure the out value
        /// stays 0.
        /// </summary>
        public bool TryGetIntValue(out int intValue)
        {
            intValue = 0;
            try
            {
                if (value is int)
                {
                    intValue = (int)value;
                }
                else
                {
                    intValue = (int)Convert.ChangeType(value, typeof(int));
                }
            }
            catch (Exception e)
            {
                PelnetorServiceLogger.Log("Unable to convert meta data to int. " + e.Message, PelnetorServiceLogger.LogLevel.ERROR);
                return false;
            }
            return true;
        }
        [JsonProperty]
        [DefaultValue(PlayerDuration.UntilCanceled)]
        public PlayerDuration remainingDuration = PlayerDuration.UntilCanceled;
    }
}
