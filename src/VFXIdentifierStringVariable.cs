/*
 * String variable whose value is fixed by its VFXIdentifier, written as bundle ID, slash, asset
 * ID. The entity and state passed to GetValue play no part.
 */
using Newtonsoft.Json;

namespace MatchLogic {
    public class VFXIdentifierStringVariable : StringVariable, IStaticStringVariable
    {
        [JsonProperty]
        public VFXIdentifier vfxIdentifier;

        [JsonConstructor]
        public VFXIdentifierStringVariable() { }
    
        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            return GetValue();
        }

        public string GetValue()
        {
            var output = string.Empty;
            if (vfxIdentifier != null)
            {
                // Gives the same text as VFXIdentifier.ToString, with the separator written out; a
                // null identifier gives an empty string.
                output = vfxIdentifier.vfxBundleId + "/" + vfxIdentifier.vfxAssetId;
            }
            return output;
        }
    }
}
