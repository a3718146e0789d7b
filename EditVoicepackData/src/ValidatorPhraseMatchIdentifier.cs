/*
 * Reports a modification of type AIRLINE or AGENT_NAME that has a voice whose phrase, uppercased,
 * differs from the identifier name. Validate returns a new validator at the first such voice, and
 * null otherwise, for rejected requests or for other identifier types.
 */
using System;

namespace EditVoicepack
{
    public class ValidatorPhraseMatchIdentifier : Validator
    {
        private ValidatorPhraseMatchIdentifier()
        {
        }

        public override string Code
        {
            get { return "PhraseMatchId"; }
        }

        public override string Text
        {
            get { return "The phrase for one or more voices does not match the identifier."; }
        }

        public override string Description
        {
            get
            {
                return "According to the standards in Flight Simulator, the phrase should match the " +
                    "identifier for callsigns, airport names, and agent names.";
            }
        }

        public static Validator Validate(Modification m)
        {
            if (m.Request != null && m.Request.State == States.Rejected)
                return null;

            if (m.IdentifierType == "AIRLINE" || m.IdentifierType == "AGENT_NAME")
            {
                foreach (Voice v in m.Voices)
                    if (v.Phrase.ToUpper(culture) != m.IdentifierName)
                        return new ValidatorPhraseMatchIdentifier();
            }
            return null;
        }
    }
}
