/*
 * Flags a modification whose voice phrases break title case: a word that starts with a lowercase
 * ASCII letter, or that holds an uppercase ASCII letter after its first character. Validate scans
 * each phrase character by character, treating space and hyphen as word breaks. It returns a new
 * validator at the first offending word, unless that word contains a digit; rejected requests and
 * clean phrases give null.
 */
using System;
using System.Text.RegularExpressions;

namespace EditVoicepack
{
    public class ValidatorPhraseCase : Validator
    {
        private static Regex ignoreWordsRegex = new Regex(@"\d");

        private ValidatorPhraseCase()
        {
        }

        public override string Code
        {
            get { return "PhraseCase"; }
        }

        public override string Text
        {
            get { return "One or more phrases is not written with \"Title Case\"."; }
        }

        public override string Description
        {
            get
            {
                return "Unless the phrase is an abriviation or agronym, it should be written in " +
                    "title case (first character of each word upper case, remaining characters lower " +
                    "case).";
            }
        }

        public static Validator Validate(Modification m)
        {
            if (m.Request != null && m.Request.State == States.Rejected)
                return null;

            string previousPhrase = "";
            bool hasMistake = false;

            foreach (Voice v in m.Voices)
            {
                // Skips a phrase equal to the one just checked; the comparison is only with the
                // previous voice, so a repeat further down the list is checked again.
                if (v.Phrase == previousPhrase) continue;

                bool atWordStart = true;
                for (int i = 0; i < v.Phrase.Length; i++)
                {
                    char c = v.Phrase[i];

                    if (atWordStart && 'a' <= c && c <= 'z')
                        hasMistake = true;
                    else if (!atWordStart && 'A' <= c && c <= 'Z')
                        hasMistake = true;

                    if (hasMistake)
                    {
                        // Ignore if word contains numbers
                        int wordStart = v.Phrase.LastIndexOf(' ', i)+1;
                        // Only spaces bound the word here, while hyphens also start words in the
                        // case check: in "Ab2-cd" the lowercase c is excused because the whole
                        // "Ab2-cd" holds a digit.
                        int wordEnd = v.Phrase.IndexOf(' ', wordStart);
                        if (wordEnd == -1) wordEnd = v.Phrase.Length;
                        string word = v.Phrase.Substring(wordStart, wordEnd-wordStart);

                        if (ignoreWordsRegex.IsMatch(word))
                        {
                            // Clearing the flag lets the scan go on to the later characters.
                            hasMistake = false;
                        }
                        else
                        {
                            // No check for second word or comparison with identifier needed.
                            return new ValidatorPhraseCase();
                        }
                    }

                    if (c == ' ' || c == '-')
                        atWordStart = true;
                    else
                        atWordStart = false;
                }
                previousPhrase = v.Phrase;
            }

            return null;
        }
    }
}
