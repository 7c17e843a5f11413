using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
   /// <summary>
   /// A SubAction that will call the last index of the current process of the parent action,
   /// effectively ending all further subactions from taking place
   /// </summary>
   [Serializable]
   public class EndAction : SubAction
   {
      public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity,
         StateInformation stateInformation)
      {
         // Index -1 is the end of the process, so the remaining subactions are skipped and the
         // method always returns true.
         stateInformation.matchOperation.GetCurrentAction().SetCurrentProcessIndex(-1, true);
         return true;
      }
      
      internal override List<Tuple<string,string>> GetLocParams()
      {
         return new List<Tuple<string, string>>();
      }

      public override SubActionType GetSubActionType()
      {
         return SubActionType.EndAction;
      }
   }
}
