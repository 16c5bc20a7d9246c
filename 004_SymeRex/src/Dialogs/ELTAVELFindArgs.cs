/*
 * Carries the options of a find request, and for a replace request also the replacement text, from
 * a dialog to whatever handles the search. Every value is fixed by the constructor, and only
 * Handled can change afterwards.
 */
using System;

namespace SymeRex.Dialogs
{
    public class ELTAVELFindArgs : EventArgs
    {
        public ELTAVELFindArgs(string findString, bool nextOccurrence, bool onlyWholeWord, bool caseSensitive, bool useWildCards)
        {
            OnlyWholeWord = onlyWholeWord;
            CaseSensitive = caseSensitive;
            UseWildCards = useWildCards;
            NextOccurrence = nextOccurrence;
            FindString = findString;
            Handled = false;
        }
        public bool OnlyWholeWord { get; }
        public bool CaseSensitive { get; }
        public bool UseWildCards { get; }
        public bool NextOccurrence { get; }
        public string FindString { get; }
        /// <summary>
        /// The only settable value; the constructor starts it at false.
        /// </summary>
        public bool Handled { get; set; }
    }

    public class ELTAVELReplaceArgs : ELTAVELFindArgs
    {
        public ELTAVELReplaceArgs(string findString, string replaceString, bool nextOccurrence, bool onlyWholeWord, bool caseSensitive, bool useWildCards) :
          base(findString, nextOccurrence, onlyWholeWord, caseSensitive, useWildCards)
        {
            ReplaceString = replaceString;
        }
        public string ReplaceString { get; }
    }
}
