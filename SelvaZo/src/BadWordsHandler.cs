/*
 * Detects offensive words and phrases in text. The constructor loads two lists from the data
 * folder: a general list, whose entries containing spaces also become phrases, and a Japanese
 * list. setCustomizedWords layers a user's extra bad words and allowed good words on top of these.
 * isBadString lower-cases the text and checks the whole text as one word, then each phrase with
 * letter boundaries, then Japanese entries as plain substrings when the text has Japanese
 * characters, then each punctuation-split token. It returns the hits with counts. A good word
 * cancels single-word matches and removes phrases, but not Japanese substring matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace SelvaZo
{
    public class BadWordsHandler
    {
        String badwordsFile;
        String badwordsJPFile;
        HashSet<String> allBadWords;
        HashSet<String> allBadWordsJP;
        /// <summary>
        /// Set to true in the constructor and not changed by the code shown.
        /// </summary>
        bool checkSpacelessJapanese;
        ObreZoBadWords badWordsCustomized;
        ObreZoBadWords goodWordsCustomized;
        /// <summary>
        /// Entries containing a space, matched as bounded substrings rather than as tokens.
        /// </summary>
        HashSet<String> badPhrases;

        private Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();

        /*
         * Load all bad words files.
         * Default language is English & Japanese. Language changes are not supported.
         */
        public BadWordsHandler()
        {
            this.badWordsCustomized = new ObreZoBadWords("");
            this.goodWordsCustomized = new ObreZoBadWords("");
            this.badPhrases = new HashSet<String>();

            this.badwordsFile = AppGeneralInfo.DataFolder() + "BadWords.txt";
            this.badwordsJPFile = AppGeneralInfo.DataFolder() + "BadWords.ja.txt";

            this.allBadWords = new HashSet<string>();
            this.allBadWordsJP = new HashSet<string>();

            init();
            this.checkSpacelessJapanese = true;
        }

        /*
         * loads default bad words
         * sets up badPhrases
         */
        private void loadAndInitBadWords(HashSet<String> badWords, HashSet<String> badPhrases, String file)
        {
            try
            {
                String fileContent;
                using (var strm = new StreamSecureReader(File.OpenRead(file)))
                {
                    fileContent = strm.ReadToEnd();
                }

                // Each line is one entry. Entries are stored lower-cased, and duplicates are
                // dropped.
                String[] arrWords = fileContent.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String word in arrWords)
                {
                    if (word == null || word == String.Empty)
                        continue;

                    String wordLowCase = word.ToLower();
                    if (badWords.Contains(wordLowCase) == false)
                    {
                        badWords.Add(wordLowCase);

                        // The space test uses the original line, but the lower-cased form is
                        // stored. Passing a null set, as for the Japanese list, collects no
                        // phrases.
                        if (badPhrases != null && word.Contains(" "))
                            badPhrases.Add(wordLowCase);
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable file is logged, and nothing from it is added.
                Tracer.Debug(ex);
            }
        }

        /*
         * Initial load of bad words
         */
        public void init()
        {
            loadAndInitBadWords(allBadWords, this.badPhrases, this.badwordsFile);
            loadAndInitBadWords(allBadWordsJP, null, this.badwordsJPFile);
        }

        /*
         * Called when customized words need to be handled
         */
        public void setCustomizedWords(ObreZoBadWords setBadWordsCustomized, ObreZoBadWords setGoodWordsCustomized)
        {
            this.badWordsCustomized = (ObreZoBadWords)setBadWordsCustomized.Clone();
            this.goodWordsCustomized = (ObreZoBadWords)setGoodWordsCustomized.Clone();
            // the text is lower-cased before matching, so the custom words are too
            this.badWordsCustomized.setWords = new HashSet<String>(this.badWordsCustomized.setWords.Select(w => w.ToLower()));
            this.goodWordsCustomized.setWords = new HashSet<String>(this.goodWordsCustomized.setWords.Select(w => w.ToLower()));
            // the phrases start again from the built-in ones, so a custom phrase removed since leaves them
            this.badPhrases = new HashSet<String>(this.allBadWords.Where(w => w.Contains(" ")));

            // Custom bad phrases join the set first and custom good phrases then remove matching
            // entries, so a phrase on both lists ends up absent.
            foreach (String word in badWordsCustomized.setWords)
            {
                if (word.Contains(" ") && badPhrases.Contains(word) == false)
                    badPhrases.Add(word);
            }

            foreach (String word in goodWordsCustomized.setWords)
            {
                if (word.Contains(" ") && badPhrases.Contains(word))
                    badPhrases.Remove(word);
            }
        }

        /// <summary>
        /// Returns true at the first character in Hiragana (U+3040–309F), Katakana (U+30A0–30FF) or
        /// the Kanji range U+4E00–9FBF.
        /// </summary>
        private bool containsJapaneseString(String str)
        {
            try
            {
                foreach (Char c in str)
                {
                    //Hiragana            3040-309F
                    if (c >= '\u3040' && c <= '\u309F')
                        return true;

                    //Katakana
                    if (c >= '\u30A0' && c <= '\u30FF')
                        return true;

                    //Kanji               4E00-9FBF
                    if (c >= '\u4E00' && c <= '\u9FBF')
                        return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                return false;
            }
        }

        private bool isBadWord(String testWord)
        {
            // Good words win: a word on the good list is never bad, even when it is on the
            // built-in or custom bad list.
            return !this.goodWordsCustomized.setWords.Contains(testWord) &&
                   (this.allBadWords.Contains(testWord) || this.badWordsCustomized.setWords.Contains(testWord));
        }

        public bool isBadString(String potentialBadString, out Dictionary<String, int> badwordsFreq)
        {
            // Never null on return. The method returns true exactly when this has at least one
            // entry.
            badwordsFreq = new Dictionary<String, int>();

            potentialBadString = potentialBadString.ToLower();

            // Line breaks and NUL characters become spaces, so phrases that span them still match.
            potentialBadString = potentialBadString.Replace(Environment.NewLine, " ");
            potentialBadString = potentialBadString.Replace("\0", " ");
            
            // The whole text is first tested as one word. A message that is exactly one listed
            // word returns at once with only that entry.
            if (isBadWord(potentialBadString))
            {
                badwordsFreq.Add(potentialBadString, 1);
                return true;
            }

            foreach (String badWord in this.badPhrases)
            {
                if (potentialBadString.Contains(badWord))
                {
                    // For example, for the phrase "bad thing" in "bad things, a bad thing", the
                    // first hit is followed by 's', so the search moves on to the second hit,
                    // which stands alone and counts.
                    int idx = potentialBadString.IndexOf(badWord);

                    // an occurrence inside a longer word does not count, a later one on its own does
                    while (idx >= 0 && ((idx > 0 && Char.IsLetter(potentialBadString[idx - 1])) || ((idx + badWord.Length) < potentialBadString.Length && Char.IsLetter(potentialBadString[idx + badWord.Length]))))
                        idx = potentialBadString.IndexOf(badWord, idx + 1);
                    if (idx < 0)
                        continue;

                    // Each phrase is recorded once with count 1, however often it occurs.
                    badwordsFreq.Add(badWord, 1);
                }
            }

            if (this.checkSpacelessJapanese && containsJapaneseString(potentialBadString))
            {
                foreach (String potentialBadJPWord in this.allBadWordsJP)
                {
                    // Plain substring match with no boundary check and no good-word check; each
                    // Japanese entry adds at most one per call.
                    if (potentialBadString.Contains(potentialBadJPWord))
                    {
                        if (badwordsFreq.ContainsKey(potentialBadJPWord))
                            badwordsFreq[potentialBadJPWord]++;
                        else
                            badwordsFreq.Add(potentialBadJPWord, 1);
                    }
                }
            }

            // Tokens are split on spaces and common punctuation, and counts accumulate. If "no" is
            // listed, "no, no!" gives it count 2, added to any count it already got above.
            foreach (String potentialBadWord in potentialBadString.Split(new string[] { " ", ".", ",", ":", "!", "?", "\"", "\t", "\r", "\n", "+", "-", ";", "(", ")" },
                        StringSplitOptions.RemoveEmptyEntries))
            {
                String trimmedWord = potentialBadWord.Trim();
                if (isBadWord(trimmedWord))
                {
                    if (badwordsFreq.ContainsKey(trimmedWord))
                        badwordsFreq[trimmedWord]++;
                    else
                        badwordsFreq.Add(trimmedWord, 1);
                }
            }

            if (badwordsFreq.Count == 0)
                return false;

            return true;
        }
    }
}
