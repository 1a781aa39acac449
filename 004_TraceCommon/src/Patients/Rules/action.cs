/*
 * Declares plain classes that mirror a rules document. rules holds applications; each application
 * has a name, rulesets and validation sets. A ruleset ties a worklist and a trigger to a list of
 * actions, and a validation set ties a worklist and a trigger to the field names it checks.
 */
using System.Collections.Generic;



namespace Trace.Common.Patients.Rules
{
    public class action
    {
        public string id { get; set; }
        public bool required { get; set; }
        public string fill { get; set; }
    }

    public class application
    {
        public string name { get; set; }
        /// <summary>
        /// Neither list is created by the class, so both stay null until assigned.
        /// </summary>
        public List<ruleset> rules { get; set; }
        public List<validationset> validations { get; set; }
    }

    public class rules
    {
        public List<application> applications { get; set; }
    }

    public class ruleset
    {
        public string worklist { get; set; }
        public trigger trigger { get; set; }
        public List<action> actions { get; set; }
    }

    public class trigger
    {
        public string id { get; set; }
        public string type { get; set; }
        /// <summary>
        /// keywords is never initialized here, so it is null unless the source supplies it.
        /// </summary>
        public List<string> keywords { get; set; }
    }

    public class validationset        
    {
        public string worklist { get; set; }
        public trigger trigger { get; set; }
        public List<string> fieldNamesToValidate { get; set; }
        /// <summary>
        /// This default message stays in place whenever the source leaves errorMessage unset after
        /// construction.
        /// </summary>
        public string errorMessage { get; set; } = "This patient's information is incomplete";
        public bool allMustValidate { get; set; }
    }
}
