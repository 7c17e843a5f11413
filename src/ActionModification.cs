/*
 * Records one change that an action made to a match board, in a form that Newtonsoft.Json can
 * serialize and that can be printed. Each modification carries the action, sub-action and origin
 * entity IDs and the origin board position and index. It also holds a list of UpdatedEntity
 * snapshots with a parallel list of distinct entity IDs. The Add and Remove methods keep the ID
 * list in step with the snapshots. RebuildUpdatedEntities regenerates the snapshots from a board
 * when there are more IDs than snapshots, and the base GetEventsTriggeredByModification runs it
 * before returning an empty list. PrintInheritor, Privatize and
 * PossibleToCauseKnockoutWithModification are virtual hooks with neutral defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MatchLogic.Utils;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class ActionModification
    {
        /// <summary>
        /// A reference to the action that initiated this modification
        /// </summary>
        [JsonProperty]
        public string actionProcessID { get; private set; }

        /// <summary>
        /// The reference to the SubAction that initiated this modification
        /// </summary>
        [JsonProperty]
        public string subActionProcessID { get; private set; }

        /// <summary>
        /// Set to a fresh GUID string by every constructor; during deserialization Newtonsoft.Json
        /// assigns the stored value after the constructor runs, when one is present.
        /// </summary>
        [JsonProperty]
        public string actionModificationID;

        /// <summary>
        /// Not serialized, so a deserialized instance keeps the StaticMatchBoardPositionUtils
        /// created in the parameterless constructor.
        /// </summary>
        [JsonIgnore]
        protected readonly IMatchBoardPositionUtils matchBoardPositionUtils;

        [JsonProperty]
        public string actionGUID { get; private set; }

        [JsonProperty]
        public string actionOriginEntityID { get; private set; }

        [JsonProperty]
        public BoardPos actionOriginBoardPos { get; private set; }

        /// <summary>
        /// The initializer supplies -1, which stays until SetOriginIndex is called; the
        /// DefaultValue attribute assigns nothing on its own.
        /// </summary>
        [JsonProperty]
        [DefaultValue(-1)]
        public int actionOriginIndex { get; private set; } = -1;

        [JsonProperty]
        public ActionModificationData actionModificationData { get; protected set; }

        [JsonProperty]
        public ActionResolutionInfluencingFactorCollection ActionResolutionInfluencingFactorCollection { get; private set; }

        /// <summary>
        /// Snapshots in insertion order; one entity may appear more than once here, while
        /// updatedEntityIDs lists each ID once.
        /// </summary>
        [JsonProperty]
        internal List<UpdatedEntity> updatedEntities = new List<UpdatedEntity>();

        [JsonProperty]
        public List<string> updatedEntityIDs = new List<string> { };

        /// <summary>
        /// A read-only view over the same list, so later additions show through it.
        /// </summary>
        public IReadOnlyList<UpdatedEntity> UpdatedEntities { get => updatedEntities; }

        #region Constructors

        /// <summary>
        /// Used by Newtonsoft.Json and as the first step of the other constructor, which then
        /// overwrites the origin fields and the position utilities.
        /// </summary>
        [JsonConstructor]
        protected ActionModification()
        {
            this.actionModificationID = Guid.NewGuid().ToString();
            this.actionGUID = null;
            this.actionOriginEntityID = null;
            this.matchBoardPositionUtils = new StaticMatchBoardPositionUtils();
            this.ActionResolutionInfluencingFactorCollection = ActionResolutionInfluencingFactorCollection.GetInstance();
        }

        protected ActionModification(string actionGuid, string actionOriginEntityID, string actionProcessID, string subActionProcessID, BoardPos originPos = BoardPos.NONE, IMatchBoardPositionUtils matchBoardPositionUtils = null) : this()
        {
            this.actionProcessID = actionProcessID;
            this.actionGUID = actionGuid;
            this.actionOriginEntityID = actionOriginEntityID;
            this.actionOriginBoardPos = originPos;
            this.subActionProcessID = subActionProcessID;
            // A null argument falls back to a new StaticMatchBoardPositionUtils, so this field is
            // set after either constructor.
            this.matchBoardPositionUtils = matchBoardPositionUtils ?? new StaticMatchBoardPositionUtils();
        }

        #endregion Constructors

        /// <summary>
        /// Prints out the modification 
        /// </summary>
        public string Print(MatchBoard board, bool verbose)
        {
            // Verbose output inserts the ID lines between the type name and the subclass text
            // returned by PrintInheritor.
            return "ModificationType: " + this.GetType().Name + "\n" +
                (verbose ? "ActionModificationID: " + this.actionModificationID + "\n" +
                "ActionProcessID: " + this.actionProcessID + "\n" +
                "ActionGUID: " + this.actionGUID + "\n" +
                "ActionOriginEntityID: " + this.actionOriginEntityID + "\n" : string.Empty) +
                PrintInheritor(board, verbose);
        }

        /// <summary>
        /// This is used to add a MatchEntity's information to this ActionModification's updated entity information.
        /// </summary>
        public void AddUpdatedEntity(MatchEntity matchEntity)
        {
            // Copies the entity's IDs and positions at call time, so later moves of the entity do
            // not change this record.
            UpdatedEntity updatedEntity = new UpdatedEntity();
            updatedEntity.entityID = matchEntity.entityID;
            updatedEntity.curPos = matchEntity.currentPos;
            if (matchEntity is CardEntity card)
            {
                updatedEntity.prevPos = card.previousPos;
                updatedEntity.curParentEntityID = card.currentParentEntityID;
                updatedEntity.prevParentEntityID = card.previousParentEntityID;
                updatedEntity.isCard = true;
            }
            else
            {
                // For non-card entities prevPos repeats the current position, the parent IDs stay
                // null and isCard stays false.
                updatedEntity.prevPos = matchEntity.currentPos;
            }

            updatedEntities.Add(updatedEntity);

            // Duplicate snapshots are allowed, but the ID is listed only once.
            if (!updatedEntityIDs.Contains(matchEntity.entityID))
            {
                updatedEntityIDs.Add(matchEntity.entityID);
            }
        }

        /// <summary>
        /// When the ID list is longer than the entity list (for example, after deserializing
        /// data without the entries), entries are rebuilt from the board's current state. Any explicit
        /// prevPos/curPos overrides are lost, and an ID missing from the board ends up passing
        /// whatever GetEntityByID returns.
        /// </summary>
        public void RebuildUpdatedEntities(MatchBoard workingBoard)
        {
            // Clearing first leaves one snapshot per ID after the rebuild; when the counts are
            // equal, or there are more snapshots than IDs, nothing changes.
            if (updatedEntityIDs.Count > updatedEntities.Count)
            {
                updatedEntities.Clear();
                foreach (string entityID in updatedEntityIDs)
                {
                    this.AddUpdatedEntity(workingBoard.GetEntityByID(entityID));
                }
            }
        }

        /// <summary>
        /// This is used to add to the updatedEntites with specific prevPos and curPos values instead of using the current position of the matchEntity.
        /// </summary>
        public void AddUpdatedEntity(MatchEntity matchEntity, BoardPos prevPos, BoardPos curPos)
        {
            // This overload leaves isCard false and both parent IDs null, even when the entity is
            // a card.
            updatedEntities.Add(new UpdatedEntity()
            {
                entityID = matchEntity.entityID,
                curPos = curPos,
                prevPos = prevPos
            });

            if (!updatedEntityIDs.Contains(matchEntity.entityID))
            {
                updatedEntityIDs.Add(matchEntity.entityID);
            }
        }

        public void RemoveUpdatedEntity(string entityID)
        {
            // Removes only the first entry for this ID; the ID leaves updatedEntityIDs with its
            // last entry.
            var index = updatedEntities.FindIndex(x => { return x.entityID == entityID; });
            if (index > -1)
            {
                updatedEntities.RemoveAt(index);
                if (!HasUpdatedEntity(entityID))
                {
                    updatedEntityIDs.Remove(entityID);
                }
            }
        }

        public bool HasUpdatedEntity(string entityID)
        {
            // Linear scan over the snapshots.
            return updatedEntities.FindIndex(x => { return x.entityID == entityID; }) >= 0;
        }

        public void SetOriginIndex(int index)
        {
            this.actionOriginIndex = index;
        }

        #region Privatization

        /// <summary>
        /// The base version ignores its arguments and changes nothing.
        /// </summary>
        public virtual void Privatize(bool p1InSetup, bool p2InSetup, bool isPlayer1, List<MatchEntity> entitiesToUpdate, List<string> hiddenEffects)
        {
            return;
        }

        #endregion Privatization

        #region Abstract
        public virtual List<MatchEvent> GetEventsTriggeredByModification(MatchBoard board)
        {
            // Fills in missing snapshots from the board first; the base version then returns an
            // empty list.
            this.RebuildUpdatedEntities(board);

            return new List<MatchEvent>();
        }

        public virtual string PrintInheritor(MatchBoard board, bool verbose)
        {
            return string.Empty;
        }

        public virtual bool PossibleToCauseKnockoutWithModification()
        {
            // The base class answers true unless a subclass overrides this.
            return true;
        }
        #endregion Abstract

        #region SubclassesTypeEnum
        /// <summary>
        /// One entity's position and parent IDs before and after the modification, serialized
        /// together with it.
        /// </summary>
        public class UpdatedEntity
        {
            /// <summary>
            /// The DefaultValue attributes here only describe defaults to a serializer; a new
            /// instance starts with null strings, false and the default BoardPos.
            /// </summary>
            [JsonProperty]
            [DefaultValue("PRIVATE")]
            public string entityID;

            [JsonProperty]
            [DefaultValue(BoardPos.Player1Deck)]
            public BoardPos prevPos;

            [JsonProperty]
            public string prevParentEntityID;

            [JsonProperty]
            [DefaultValue(BoardPos.Player1Hand)]
            public BoardPos curPos;

            [JsonProperty]
            public string curParentEntityID;

            [JsonProperty]
            public bool isCard;
        }


        #endregion SubclassesTypeEnum
    }
}
