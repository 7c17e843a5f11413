/*
 * Supplies the keys used for localization parameters: fixed keys for action and selected-card
 * values, and per-instance keys formed by appending a fixed suffix to the filtered object name
 * given to the constructor.
 */
namespace MatchLogic
{
    public class LocParameterNameProvider
    {
        /// <summary>
        /// LocParameterProvider pairs these shared keys with values read from actions and entities.
        /// </summary>
        public const string SelectedCardSourceIdParamId = "selected_card_source_id";
        public const string ActionGuidLocParamId = "action_guid";
        public const string ActionSourceIdLocParamId = "action_sourceID";
        public const string ActionNameLocParamId = "action_name";
        public const string ActionCardGuidLocParamId = "action_card_guid";

        private readonly string _filteredObjectName;
        
        public LocParameterNameProvider(string filteredObjectName)
        {
            _filteredObjectName = filteredObjectName;
        }

        /// <summary>
        /// Each getter only concatenates a suffix, so a name "target" gives "target_filter_format".
        /// A null name concatenates as empty, giving "_filter_format".
        /// </summary>
        public string GetFilterFormatLocParameterName()
        {
            return _filteredObjectName + "_filter_format";
        }
        
        public string GetFilterTypeLocParameterName()
        {
            return _filteredObjectName + "_filter_type";
        }
        
        public string GetFilterStageLocParameterName()
        {
            return _filteredObjectName + "_filter_stage";
        }

        public string GetFilterPropertiesLocParameterName()
        {
            return _filteredObjectName + "_filter_properties";
        }
        
        public string GetLocationLocParameterName()
        {
            return _filteredObjectName + "_location";
        }
        
        public string GetPlayerLocParameterName()
        {
            return _filteredObjectName + "_player";
        }

        public string GetSelfLocParameterName()
        {
            return _filteredObjectName + "_self";
        }
        
        public string GetFilterEnergyValueLocParameterName()
        {
            return _filteredObjectName + "_filter_energy_value";
        }
    }
}
