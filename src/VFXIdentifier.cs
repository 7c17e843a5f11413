/*
 * Names a visual effect by bundle ID and asset ID plus a display name, and converts to and from
 * the text form "bundle/asset". Equality and hashing cover all three fields, while the text form
 * carries only the two IDs.
 */
using System;
using Newtonsoft.Json;

namespace MatchLogic {
    [Serializable]
    public class VFXIdentifier {
        private const char SeparatorCharacter = '/';
        [JsonProperty]
        public string displayName = "";
        [JsonProperty]
        public string vfxBundleId = "";
        [JsonProperty]
        public string vfxAssetId = "";

        [JsonConstructor]
        public VFXIdentifier() { }

        public VFXIdentifier(string bundleId, string assetId)
        {
            // displayName stays empty, which matches what TryConvertStringToVfxIdentifier
            // produces.
            vfxBundleId = bundleId;
            vfxAssetId = assetId;
        }

        public static bool TryConvertStringToVfxIdentifier(string toConvert, out VFXIdentifier vfxIdentifier) {
            vfxIdentifier = null;
            if (string.IsNullOrEmpty(toConvert)) {
                return false;
            }
            // Empty pieces are dropped, so "fx//burst/" still gives two parts. "a/b/c" gives three
            // and fails, as does a string with no separator.
            var split = toConvert.Split(SeparatorCharacter, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length != 2) {
                return false;
            }
            // Example: "fx/burst" yields bundle "fx" and asset "burst". displayName is not carried
            // in the text, so a parsed identifier equals its source only when that source's
            // displayName is empty.
            vfxIdentifier = new VFXIdentifier(split[0], split[1]);
            return true;
        }
        
        public override string ToString() {
            return $"{vfxBundleId}{SeparatorCharacter}{vfxAssetId}";
        }

        protected bool Equals(VFXIdentifier other)
        {
            return displayName == other.displayName && vfxBundleId == other.vfxBundleId && vfxAssetId == other.vfxAssetId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a derived instance never equals a base one,
            // even with the same fields.
            if (obj.GetType() != GetType()) return false;
            return Equals((VFXIdentifier) obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply by 397 wrap on overflow instead of throwing. Null fields
            // hash as 0, and the fields read here are public and can change after the hash is
            // taken.
            unchecked
            {
                var hashCode = (displayName != null ? displayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (vfxBundleId != null ? vfxBundleId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (vfxAssetId != null ? vfxAssetId.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
