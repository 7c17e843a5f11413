/*
 * Turns stored board JSON into a MatchBoard, choosing between two formats by looking at the start
 * of the text. Content whose opening characters hold the quoted data_Type key goes through
 * MatchBoard.ConvertAbstractJsonToMatchBoard; anything else is deserialized directly.
 * TryConvertToStandardJsonFormat reuses that choice to re-serialize the abstract form into the
 * direct form.
 */
using System;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class JsonMatchBoardProvider : IMatchBoardProvider
    {
        private readonly string _jsonContent;

        /// <summary>
        /// Only the first 22 characters are searched, which is twice the 11-character key with its
        /// quotes, so the key must appear near the top; a shorter string is searched whole.
        /// </summary>
        private static readonly int JsonStartSampleLength = AbstractBlobSerializationSignifier.Length * 2;
        private const string AbstractBlobSerializationSignifier = "\"data_Type\"";

        public JsonMatchBoardProvider(string jsonContent)
        {
            if (jsonContent == null)
            {
                throw new ArgumentNullException(nameof(jsonContent));
            }
            if (string.IsNullOrWhiteSpace(jsonContent))
            {
                throw new ArgumentException(nameof(jsonContent));
            }
            
            _jsonContent = jsonContent;
        }

        public MatchBoard GetMatchBoard()
        {
            if (IsSerializedFromAbstractBlob(_jsonContent))
            {
                return MatchBoard.ConvertAbstractJsonToMatchBoard(_jsonContent);
            }

            return JsonConvert.DeserializeObject<MatchBoard>(_jsonContent, DeserializeResolver.settings);
        }

        public bool TryConvertToStandardJsonFormat(out string matchboardInStandardJson)
        {
            // The output starts as the input, so a caller gets the original JSON back both when it
            // is already standard and when conversion fails.
            matchboardInStandardJson = _jsonContent;
            if (IsSerializedFromStandardJson(_jsonContent))
            {
                return true;
            }
            try
            {
                // Converting means building the board from the abstract form and serializing it
                // with the standard settings; any exception there is logged and becomes a false
                // result.
                matchboardInStandardJson = JsonConvert.SerializeObject(GetMatchBoard(), SerializeResolver.settings);
            }
            catch (Exception ex)
            {
                PelnetorServiceLogger.Log($"Failed to convert match board to standard json format. " +
                                         $"The board state may be invalid, or was serialized with a prior version of MatchLogic that is no longer supported:\n{ex}",
                    PelnetorServiceLogger.LogLevel.ERROR);
                PelnetorServiceLogger.Flush();
                return false;
            }
            return true;
        }

        private bool IsSerializedFromStandardJson(string jsonContent) => !IsSerializedFromAbstractBlob(jsonContent);

        private bool IsSerializedFromAbstractBlob(string jsonContent) => 
            jsonContent.Substring(0, Math.Min(JsonStartSampleLength, jsonContent.Length)).Contains(AbstractBlobSerializationSignifier);
    }
}
