namespace ZaldeLix.Versioning.Git
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System;

    using UnityEngine;

    using ZaldeLix.Utility;

    /// <summary>
    /// <para>
    /// A structure that represents the details of a Git commit. These details may change from Git 
    /// version to Git version, etc.
    /// </para>
    /// <para>
    /// Additionally, up-to-date documentation can be difficult to find. See the Git 
    /// <see href="https://git-scm.com/docs/git-log#_pretty_formats"/> documentation for the pretty formats 
    /// supplied by the <c>git log</c> command.
    /// </para>
    /// </summary>
    [Serializable]
    public struct GitCommit
    {
        const string COMMIT_HASH_NAME = "HASH";
        const string MERGE_A = "MERGE_A";
        const string MERGE_B = "MERGE_B";
        const string AUTHOR_NAME = "AUTHOR_NAME";
        const string AUTHOR_EMAIL_NAME = "AUTHOR_EMAIL";
        const string DATE_NAME = "DATE";
        const string TITLE_NAME = "TITLE";
        const string MESSAGE_NAME = "MESSAGE";

        /// <summary>
        /// IgnoreCase lets [a-z0-9] also match uppercase hex.
        /// </summary>
        const string COMMIT_HASH_PATTERN = @"commit\s+(?<" + COMMIT_HASH_NAME + @">[a-z0-9]+)\r?\n"; // This should roughly match HASH in "commit <HASH>\n"
        const string OPTIONAL_MERGE_PATTERN = @"(Merge:\s+(?<" + MERGE_A + @">[a-z0-9]+)\s+(?<" + MERGE_B + @">[a-z0-9]+)\r?\n)?"; // This should roughly match "Merge: <HASH> <HASH>\n" as an optional expression
        /// <summary>
        /// The greedy name group backtracks to the last " &lt;" on the line, so names that contain
        /// spaces still parse.
        /// </summary>
        const string AUTHOR_PATTERN = @"Author:\s+(?<" + AUTHOR_NAME + @">.+)\s+\<(?<" + AUTHOR_EMAIL_NAME + @">.+)\>\r?\n"; // This should roughly match "Author: <NAME> <<EMAIL>>\n"
        const string DATE_PATTERN = @"Date:\s+(?<" + DATE_NAME + @">.+?)\r?\n"; // This should roughly match "Date:   <DATE>\n"
        /// <summary>
        /// At least four leading whitespace characters mark an indented body line, as git log
        /// prints them. \s also consumes the blank line before it.
        /// </summary>
        const string TITLE_PATTERN = @"\s{4}\s*(?<" + TITLE_NAME + @">.+?)\r?\n"; // This should roughly match TITLE in "    <TITLE>\n"
        const string OPTIONAL_MESSAGE_PATTERN = @"(\s{4}\s*(?<" + MESSAGE_NAME + @">.*?)\r?\n)?"; // This should roughly match the optional MESSAGE in "    <MESSAGE>\n"
        /// <summary>
        /// This swallows the blank line between the title and the body, so the optional message
        /// group can take the next indented line.
        /// </summary>
        const string OPTIONAL_EMPTY_LINE_PATTERN = @"(\s*\r?\n)?"; // This should roughly match whitespace around the commit message.

        /// <summary>
        /// Only the first body line after the title is captured as the message. Later body lines
        /// fall outside the match.
        /// </summary>
        const string COMMIT_PATTERN = 
            COMMIT_HASH_PATTERN +
            OPTIONAL_MERGE_PATTERN +
            AUTHOR_PATTERN +
            DATE_PATTERN +
            TITLE_PATTERN +
            OPTIONAL_EMPTY_LINE_PATTERN +
            OPTIONAL_MESSAGE_PATTERN;
        
        static readonly Regex REGEX = new Regex(COMMIT_PATTERN, RegexOptions.IgnoreCase);
        
        [SerializeField]
        string message;

        [SerializeField]
        string title;

        [SerializeField]
        UnityDateTime date;

        [SerializeField]
        GitAuthor author;

        /// <summary>
        /// Unity's serializer does not serialize nullable fields, so merge information is lost in a
        /// Unity serialize round trip.
        /// </summary>
        [SerializeField]
        GitMerge? merge;

        [SerializeField]
        string commitHash;

        /// <summary>
        /// The full commit message, including <see cref="Title"/> and <see cref="Message"/>.
        /// </summary>
        public string FullMessage
        {
            get
            {
                // A null or empty part returns the other part by itself. Only when both are
                // non-empty are they joined with CRLF.
                if (Message == null)
                {
                    return Title;
                }

                if (Title == null)
                {
                    return Message;
                }

                if (Message == string.Empty)
                {
                    return Title;
                }

                if (Title == string.Empty)
                {
                    return Message;
                }

                return $"{Title}\r\n{Message}";
            }
        }

        /// <summary>
        /// The shortened version of <see cref="CommitHash"/>.
        /// </summary>
        public string ShortCommitHash
        {
            get
            {
                if (CommitHash == null)
                {
                    return null;
                }

                // Git's conventional 7-character abbreviation. Shorter hashes are returned whole
                // instead of throwing.
                return CommitHash.Substring(0, Mathf.Min(CommitHash.Length, 7));
            }
        }

        /// <summary>
        /// The full commit hash.
        /// </summary>
        public string CommitHash => commitHash;

        /// <summary>
        /// Merge information, if this commit was a merge. Otherwise <c>null</c>.
        /// </summary>
        public GitMerge? Merge => merge;

        /// <summary>
        /// The author of the commit.
        /// </summary>
        public GitAuthor Author => author;

        /// <summary>
        /// The date the commit was recorded.
        /// </summary>
        public UnityDateTime Date => date;

        /// <summary>
        /// The title of the commit.
        /// </summary>
        public string Title => title;

        /// <summary>
        /// The message body of the commit.
        /// </summary>
        public string Message => message;

        /// <summary>
        /// Converts this <see cref="GitCommit"/> into a <see cref="Revision"/>.
        /// </summary>
        /// <returns>An immutable <see cref="Revision"/> instance.</returns>
        public Revision ToRevision(string index)
        {
            return new Revision(CommitHash, index, ShortCommitHash, Date, Author.Name, FullMessage);
        }

        /// <summary>
        /// <para>
        /// Parses the output of the <c>git log</c> command, looking something like so:
        /// </para>
        /// <para>
        /// <code>
        /// commit 37156b02825e03e89f7e75ff51cb00b1d1725008
        /// Author: Name &lt;email&gt;
        /// Date:   2019-04-27 20:23:27 -0500
        /// 
        ///     A commit.
        /// </code>
        /// </para>
        /// <para>
        /// Supports parsing more than one commit in a string.
        /// </para>
        /// </summary>
        /// <param name="value">The output of the "git log" command.</param>
        /// <returns>The parsed results as <see cref="GitCommit"/>s.</returns>
        public static GitCommit[] ParseMany(string value)
        {
            // Each match is one commit. Text between matches is skipped silently, so malformed
            // entries drop out instead of failing.
            MatchCollection matches = REGEX.Matches(value);

            if (matches.Count > 0)
            {
                var commits = new List<GitCommit>(matches.Count);

                for (int i = 0; i < matches.Count; i++)
                {
                    var match = matches[i];

                    if (match != null && match.Success)
                    {
                        var commit = Parse(match.Groups);
                        commits.Add(commit);
                    }
                }

                return commits.ToArray();
            }

            // No matches gives an empty array, never null.
            return new GitCommit[0];
        }

        public static GitCommit? Parse(string value)
        {
            // Only the first commit in the text is parsed.
            Match match = REGEX.Match(value);

            if (!match.Success)
            {
                return null;
            }

            return Parse(match.Groups);
        }

        static GitCommit Parse(GroupCollection groups)
        {
            string commitHash = groups[COMMIT_HASH_NAME].Value;

            GitMerge? merge = null;

            // The merge is recorded only when both parents are present. Octopus merges with more
            // parents do not match that line.
            if (groups[MERGE_A].Success && groups[MERGE_B].Success)
            {
                merge = new GitMerge(groups[MERGE_A].Value, groups[MERGE_B].Value);
            }

            string authorName = groups[AUTHOR_NAME].Value;
            string authorEmail = groups[AUTHOR_EMAIL_NAME].Value;

            // DateTime.Parse uses the current culture and converts the offset to local time. An
            // unrecognized date format throws FormatException.
            DateTime date = DateTime.Parse(groups[DATE_NAME].Value);

            string title = groups[TITLE_NAME].Value;
            // An absent optional group yields an empty string, not null.
            string message = groups[MESSAGE_NAME].Value;

            return new GitCommit() {
                commitHash = commitHash,
                merge = merge,
                author = new GitAuthor(authorName, authorEmail),
                date = date,
                title = title,
                message = message
            };
        }

        public override string ToString()
        {
            string messageString = string.IsNullOrEmpty(Message) ? string.Empty : $"\r\n\r\n    {Message}";

            return $"commit {CommitHash}\r\nAuthor: {Author.Name} <{Author.Email}>\r\nDate:   {Date.Date.ToString("s")}\r\n\r\n    {Title}{messageString}\r\n";
        }
    }
}
