/*
 * Newtonsoft.Json maps the reply's "registration" key onto RegistrationData, which keeps
 * registration state and completed step as strings.
 */
using Newtonsoft.Json;

namespace ElnoNia
{
    public class RegistrationResponse
    {
        public string version { get; set; }

        [JsonProperty("registration")]
        public RegistrationData RegistrationData { get; set; }

    }
    public class RegistrationData
    {
        public string registrationState { get; set; }
        public string registrationStepCompleted { get; set; }
    }
}
