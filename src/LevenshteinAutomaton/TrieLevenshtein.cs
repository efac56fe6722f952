/*
 * A prefix tree of words whose lookups ignore letter case. AddWord walks one node per character,
 * creates missing children and marks the last node as a word. The Contains, GetWord and GetPrefix
 * helpers all resolve a string through TrieNode.GetChild and differ only in whether the IsWord
 * flag must be set.
 */
using System;
using System.Collections.Generic;

namespace LevenshteinAutomaton
{

    public class Trie
    {

        public TrieNode root = new TrieNode(string.Empty);

        public Trie()
        {
        }

        public Trie(IEnumerable<string> lexicon)
        {
            foreach (var word in lexicon)
                this.AddWord(word);
        }

        public void AddWord(string word)
        {

            var characters = word.ToCharArray();
            var currentNode = root;

            for (var i = 0; i < characters.Length; i++)
            {
                if (!currentNode.ContainsChildValue(characters[i]))
                {
                    // Each node's Key is its parent's Key plus the character in the case first
                    // inserted; for example, adding "Cat" then "cab" gives nodes "C", "Ca", "Cat"
                    // and "Cab".
                    currentNode.AddChild(characters[i], new TrieNode(currentNode.Key + characters[i]));
                }
                currentNode = currentNode.GetChild(characters[i]);
            }

            // An empty word marks the root itself.
            currentNode.IsWord = true;
        }

        public bool ContainsPrefix(string prefix)
        {
            return this.Contains(prefix, false);
        }

        public bool ContainsWord(string word)
        {
            return this.Contains(word, true);
        }

        public TrieNode GetWord(string word)
        {
            var tn = this.GetNode(word);
            return tn != null && tn.IsWord ? tn : null;
        }

        public TrieNode GetPrefix(string prefix)
        {
            return this.GetNode(prefix);
        }

        private bool Contains(string argString, bool word)
        {
            var tn = this.GetNode(argString);

            // A prefix check accepts any existing node, while a word check also needs IsWord.
            return ((tn != null && tn.IsWord && word) || (!word && tn != null));
        }

        public TrieNode GetNode(string argString)
        {
            // A null or empty string resolves to null, so an empty prefix is reported absent.
            return root.GetChild(argString);
        }

    }

    public class TrieNode
    {
        public readonly string Key;
        public Dictionary<char, TrieNode> Children = new Dictionary<char, TrieNode>();

        public TrieNode(string key)
        {
            this.Key = key;
        }

        public bool AddChild(char c, TrieNode child)
        {
            // Dictionary.Add rejects a duplicate key; AddWord calls this only after
            // ContainsChildValue found neither case.
            Children.Add(c, child);
            return true;
        }

        public bool ContainsChildValue(char letter)
        {
            var upper = char.ToUpper(letter);
            var lower = char.ToLower(letter);

            // Lower case is tried first, so if both cases exist as separate children, the
            // lower-case child is used.
            if (Children.ContainsKey(lower))
                return true;
            if (Children.ContainsKey(upper))
                return true;
            return false;
        }

        public TrieNode GetChild(char letter)
        {
            var upper = char.ToUpper(letter);
            var lower = char.ToLower(letter);

            if (Children.ContainsKey(lower))
                return Children[lower];
            if (Children.ContainsKey(upper))
                return Children[upper];
            return null;
        }

        public bool IsWord { get; set; }

        public TrieNode GetChild(string wordOrPrefix)
        {
            return string.IsNullOrEmpty(wordOrPrefix) ? null : this.GetChild(wordOrPrefix.ToCharArray());
        }

        public TrieNode GetChild(char[] letters)
        {
            var currentNode = this;
            // Stops at the first missing character and returns null; otherwise returns the node
            // for the last character.
            for (var i = 0; i < letters.Length && currentNode != null; i++)
            {
                currentNode = currentNode.GetChild(letters[i]);
                if (currentNode == null) return null;
            }

            return currentNode;
        }

        public TrieNode GetWord(string word)
        {
            var tn = this.GetChild(word);

            return tn != null && tn.IsWord ? tn : null;
        }

        public override string ToString()
        {
            return Key;
        }

    }

}
