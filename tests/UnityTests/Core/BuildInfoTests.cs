/*
 * Runs real git commands through ProcessUtility in a throwaway repository and checks that
 * GitCommit and GitFileStatusRecord parse their output. xUnit builds a new instance for each test,
 * so each test gets its own GUID-named temp folder: the constructor creates it and Dispose deletes
 * it. Every command goes through Git, which runs in that folder and passes identity and signing
 * settings on the command line, so commits do not depend on the machine's git configuration.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZaldeLix.Process;
using ZaldeLix.Versioning;
using ZaldeLix.Versioning.Git;

namespace UnityTests.Core
{
    /// <summary>
    /// Build info: git output fetched by ProcessUtility from a repository made in a temp folder, parsed by the Git records.
    /// </summary>
    public class BuildInfoTests : IDisposable
    {
        private readonly string repo = Path.Combine(Path.GetTempPath(), "core-git-" + Guid.NewGuid().ToString("N"));

        public BuildInfoTests() => Directory.CreateDirectory(repo);
        /// <summary>
        /// A failed cleanup is ignored so that it cannot fail a test that has already passed.
        /// </summary>
        public void Dispose() { try { Directory.Delete(repo, true); } catch (IOException) { } catch (UnauthorizedAccessException) { } }

        private ProcessResult Git(string args) =>
            ProcessUtility.RunProcess("git", "-c user.name=\"Ann Example\" -c user.email=ann@example.org -c commit.gpgsign=false " + args, repo, ProcessLogLevel.None);

        [Fact]
        public void GitLogOutputParsesIntoCommits()
        {
            Git("init -q");
            File.WriteAllText(Path.Combine(repo, "a.txt"), "one");
            Git("add a.txt");
            Git("commit -q -m \"First title\" -m \"First body\"");
            File.WriteAllText(Path.Combine(repo, "a.txt"), "two");
            Git("commit -q -a -m \"Second title\"");

            ProcessResult log = Git("log --date=iso");
            string head = Git("rev-parse HEAD").Output.Trim();
            // git log lists the newest commit first, so index 0 is the second commit and must
            // match HEAD.
            GitCommit[] commits = GitCommit.ParseMany(log.Output);

            Assert.Equal(0, log.ExitCode);
            Assert.Equal(2, commits.Length);
            Assert.Equal(head, commits[0].CommitHash);
            Assert.Equal("Second title", commits[0].Title);
            Assert.Equal("", commits[0].Message);
            // Message holds only the body and is empty when only a title was given. FullMessage
            // joins the title and body with CRLF, not with the blank line git puts between the two
            // -m paragraphs.
            Assert.Equal("First title\r\nFirst body", commits[1].FullMessage);
            Assert.Equal(("Ann Example", "ann@example.org"), (commits[1].Author.Name, commits[1].Author.Email));
            Assert.True(Math.Abs((DateTime.Now - commits[0].Date).TotalMinutes) < 10);
            Assert.Equal(head.Substring(0, 7), commits[0].ToRevision("2").ShortIdentifier);
        }

        [Fact]
        public void GitStatusLinesParseIntoFileRecords()
        {
            Git("init -q");
            File.WriteAllText(Path.Combine(repo, "kept.txt"), "one");
            Git("add .");
            Git("commit -q -m init");
            File.WriteAllText(Path.Combine(repo, "kept.txt"), "two");
            File.WriteAllText(Path.Combine(repo, "new.txt"), "new");

            // Splitting on both CR and LF and dropping empty entries leaves one porcelain line per
            // file, such as " M kept.txt" and "?? new.txt". Sorting by path then fixes the order
            // for the asserts.
            string[] lines = Git("status --porcelain --untracked-files=all").Output
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var records = lines.Select(GitFileStatusRecord.Parse).OrderBy(r => r.FilePath).ToArray();

            Assert.Equal(new[] { "kept.txt", "new.txt" }, records.Select(r => r.FilePath));
            Assert.Equal(new[] { FileStatus.Modified, FileStatus.Untracked }, records.Select(r => r.Status));
            Assert.Equal("?? new.txt", records[1].ToString());
            // A line holding only the two status characters and no path is rejected with
            // ParseException.
            Assert.Throws<GitFileStatusRecord.ParseException>(() => GitFileStatusRecord.Parse("!!"));
        }

        [Fact]
        public void ProcessWithNoOutputReportsNullAndExitCode()
        {
            // No repository is created in this test, so git exits non-zero. With --quiet it writes
            // nothing to standard output, and ProcessResult reports that as null rather than an
            // empty string.
            ProcessResult result = Git("rev-parse --verify --quiet refs/heads/none");

            Assert.NotEqual(0, result.ExitCode);
            Assert.Null(result.Output);
        }
    }
}
