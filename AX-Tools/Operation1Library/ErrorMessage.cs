/*
 * Turns an OPERATION_RESULT failure code into message text by looking up one fixed resource key
 * per code in the ResourceManager given to the constructor; the codes match those returned by
 * SettingTestRun's emergency-stop sequences.
 */
using ResourceManager;

namespace Operation1Library
{
    public class ErrorMessage
    {
        ResourceManager.ResourceManager _resource;

        public ErrorMessage(ResourceManager.ResourceManager resource)
        {
            _resource = resource;
        }

        /// <summary>
        /// Tests the codes one at a time; isAxd matters only for the two emergency-stop codes,
        /// where it selects the key ending in _AXD.
        /// </summary>
        public string GetMessage(OPERATION_RESULT result, bool isAxd)
        {
            if(result == OPERATION_RESULT.TEMP_EMERGENCY_STOP_ERR)
            {
                if (isAxd)
                {
                    return _resource.getLanguage("RES_ID_INVALID_EMERGENCY_TEMP_STOP_ERR_AXD");
                }
                return _resource.getLanguage("RES_ID_INVALID_EMERGENCY_TEMP_STOP_ERR");
            }
            if (result == OPERATION_RESULT.ALARM_RESET_ERR)
            {
                return _resource.getLanguage("RES_ID_ALARM_RESET_ERR");
            }
            if (result == OPERATION_RESULT.GET_RUM_MODE_ERR)
            {
                return _resource.getLanguage("RES_ID_RUN_MODE_GET_ERR");
            }
            if (result == OPERATION_RESULT.SET_SERVO_OFF_ERR)
            {
                return _resource.getLanguage("RES_ID_SERVO_OFF_ERR_2");
            }
            if (result == OPERATION_RESULT.GET_SERVO_INFO_ERR)
            {
                return _resource.getLanguage("RES_ID_PRM52_GET_ERR");
            }
            if (result == OPERATION_RESULT.SET_M1_ERR)
            {
                return _resource.getLanguage("RES_ID_M1SET_ERROR_MESS");
            }
            if (result == OPERATION_RESULT.SET_SERVO_INFO_ERR)
            {
                return _resource.getLanguage("RES_ID_INVALID_SERVO_ON_TEMP_ERR");
            }
            if (result == OPERATION_RESULT.PERMANENT_EMERGENCY_STOP_ERR)
            {
                if(isAxd)
                {
                    return _resource.getLanguage("RES_ID_INVALID_EMERGENCY_STOP_ERR_AXD");
                }
                return _resource.getLanguage("RES_ID_INVALID_EMERGENCY_STOP_ERR");
            }
            if (result == OPERATION_RESULT.SET_SERVO_UNUSED_ERR)
            {
                return _resource.getLanguage("RES_ID_NOT_SERVO_ON_SET_ERR");
            }
            // Reached for SUCCESS as well as for any code not listed above, so both cases give the
            // same literal, unlocalized "ERROR".
            return "ERROR";
        }
    }
}
