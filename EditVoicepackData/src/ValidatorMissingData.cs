/*
 * Checks a modification for an unset identifier, voices without a phrase and voices without sound,
 * and reports every finding in one validator object. Validate returns null when nothing is missing
 * or the request was rejected. Otherwise it passes the three flags it collected to the
 * constructor, and Text and Description build their messages from that combination.
 */
namespace EditVoicepack
{
    public class ValidatorMissingData : Validator
    {
        private bool identifier, phrase, soundSegment;

        public ValidatorMissingData(bool identifier, bool phrase, bool soundSegment)
        {
            this.identifier = identifier;
            this.phrase = phrase;
            this.soundSegment = soundSegment;
        }

        public override string Code
        {
            get { return "MissingData"; }
        }

        public override string Text
        {
            get
            {
                // The largest combinations are tested first, so with identifier and sound missing
                // but the phrase present, the third branch returns "Missing identifier and sound."
                if (identifier && phrase && soundSegment)
                    return "Missing identifier, phrase, and sound.";
                else if (identifier && phrase)
                    return "Missing identifier and phrase.";
                else if (identifier && soundSegment)
                    return "Missing identifier and sound.";
                else if (identifier)
                    return "Missing identifier.";
                else if (phrase && soundSegment)
                    return "Missing phrase and sound.";
                else if (phrase)
                    return "Missing phrase.";
                else if (soundSegment)
                    return "Missing sound.";
                // Reached only when all three flags are false; Validate does not build such an
                // object.
                return "Missing data.";
            }
        }

        public override string Description
        {
            get
            {
                string desc = "";
                // The identifier sentence ends with a space so that a voice sentence appended next
                // reads as a second sentence; with only the identifier missing, the result keeps
                // that trailing space.
                if (identifier)
                    desc = "The identifier has not been specified. ";
                if (phrase && soundSegment)
                    desc += "One or more voices do not have any sound or phrase specified.";
                else if (phrase)
                    desc += "One or more voices do not have a phrase specified.";
                else if (soundSegment)
                    desc += "One or more voices do not have any sound specified.";

                return desc;
            }
        }

        public static Validator Validate(Modification m)
        {
            if (m.Request != null && m.Request.State == States.Rejected)
                return null;

            bool incId = false, incPhrase = false, incSound = false;

            if (m.IdentifierName == "" || m.IdentifierName == "[NEW]")
                incId = true;

            foreach (Voice v in m.Voices)
            {
                if (v.Phrase == "")
                    incPhrase = true;
                if (v.SoundSegments.Count == 0)
                    incSound = true;
            }

            if (incId || incPhrase || incSound)
                return new ValidatorMissingData(incId, incPhrase, incSound);

            return null;
        }
    }
}
