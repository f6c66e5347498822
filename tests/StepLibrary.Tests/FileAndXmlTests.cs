/*
 * Tests for the file, XML, XSLT and selection steps. Each step runs through Session.Step, or is
 * chained with Then on one Scripter, so that its outcome and outputs can be read afterwards.
 * Assignments are passed as Name=Value strings. xUnit makes a new instance for every test, so each
 * test gets its own temporary folder with main and sub subfolders. Dispose removes that folder
 * with its contents. The XML tests pass their documents inline and never touch the disk.
 */
using System;
using System.IO;
using Fenrorel.StepLibrary;
using Xunit;

namespace StepLibrary.Tests
{
    public class FileAndXmlTests : IDisposable
    {
        /// <summary>
        /// A GUID in N form (32 hex digits, no dashes) gives each instance a folder name that no
        /// other run or leftover folder shares.
        /// </summary>
        private readonly string _scripts = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public FileAndXmlTests()
        {
            // main and sub match the two parts of the script location used in
            // RelativePathsFollowTheScriptLocation. They must exist before a step writes into
            // them.
            Directory.CreateDirectory(Path.Combine(_scripts, "main"));
            Directory.CreateDirectory(Path.Combine(_scripts, "sub"));
        }

        public void Dispose()
        {
            // The recursive delete removes any files a test left behind. It throws if the folder
            // is already gone, so no test may delete _scripts itself.
            Directory.Delete(_scripts, true);
        }

        [Fact]
        public void TextFiles()
        {
            string file = Path.Combine(_scripts, "a.txt");
            // The contents include an accented letter, so reading them back checks that non-ASCII
            // text survives the round trip.
            Scripter session = Session.Step<WriteTextFile>("FileName=" + file, "Contents=hi é");
            Assert.Equal("Next", session.Outcome);

            session.Then<ReadTextFile>("FileName=" + file);
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("hi é", session.Output("Contents"));

            Assert.Equal("Next", session.Then<DeleteFile>("FileName=" + file).Outcome);
            Assert.False(File.Exists(file));
            // The file was just deleted, so this read is expected to end on Fail rather than
            // throw.
            Assert.Equal("Fail", session.Then<ReadTextFile>("FileName=" + file).Outcome);
        }

        [Fact]
        public void RelativePathsFollowTheScriptLocation()
        {
            // ScriptLocation has two parts split by a bar, main and sub/script.xml. The asserts
            // below show that relative names resolve against sub by default and against main when
            // UseScriptRoot is Yes. The trailing slash makes the Uri a folder base.
            Scripter session = new Scripter { ScriptsLocation = new Uri(_scripts + "/"), ScriptLocation = "main|sub/script.xml" };

            session.Then<WriteTextFile>("FileName=current.txt", "Contents=1");
            Assert.True(File.Exists(Path.Combine(_scripts, "sub", "current.txt")));
            session.Then<WriteTextFile>("FileName=root.txt", "Contents=2", "UseScriptRoot=Yes");
            Assert.True(File.Exists(Path.Combine(_scripts, "main", "root.txt")));

            Assert.Equal("2", session.Then<ReadTextFile>("FileName=root.txt", "UseScriptRoot=Yes").Output("Contents"));
            // root.txt exists only under main, so reading it relative to sub fails.
            Assert.Equal("Fail", session.Then<ReadTextFile>("FileName=root.txt", "UseScriptRoot=No").Outcome);
            Assert.Equal("Next", session.Then<DeleteFile>("FileName=current.txt").Outcome);
            Assert.False(File.Exists(Path.Combine(_scripts, "sub", "current.txt")));
        }

        [Fact]
        public void RelativePathsNeedALocalScriptLocation()
        {
            // A ScriptsLocation that is not a local folder, or none at all, leaves nothing to
            // resolve a relative name against, so both steps end on Fail.
            Assert.Equal("Fail", new Scripter { ScriptsLocation = new Uri("http://scripts.invalid/") }.Then<WriteTextFile>("FileName=a.txt").Outcome);
            Assert.Equal("Fail", new Scripter { ScriptLocation = "main.xml" }.Then<ReadTextFile>("FileName=a.txt").Outcome);
        }

        [Fact]
        public void ReadingAFileOver64KFails()
        {
            string file = Path.Combine(_scripts, "big.txt");
            // File.WriteAllText writes UTF-8 without a byte order mark, so this file is exactly
            // 65536 bytes. The Fail shows that a file of exactly 64K is already past the limit.
            File.WriteAllText(file, new string('x', 65536));
            Assert.Equal("Fail", Session.Step<ReadTextFile>("FileName=" + file).Outcome);
        }

        [Fact]
        public void ExtractingXml()
        {
            // The five queries cover a text node, an attribute, an element, a path with no match
            // and an empty query. An element comes back as its outer XML, with the empty d element
            // written self-closing with a space. A path with no match gives an empty string, and
            // the empty Query5 does not fail the step.
            Scripter session = Session.Step<ExtractXml>("doc=<a id=\"7\"><b>1</b><c><d/></c></a>", "Query1=/a/b/text()", "Query2=/a/@id", "Query3=/a/c", "Query4=/a/x", "Query5=");
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("1", session.Output("Result1"));
            Assert.Equal("7", session.Output("Result2"));
            Assert.Equal("<c><d /></c>", session.Output("Result3"));
            Assert.Equal("", session.Output("Result4"));
        }

        [Fact]
        public void ExtractingXmlWithNamespaces()
        {
            // The root declares prefix p and a default namespace. XPath has no default namespace,
            // so w can only be reached through a prefix bound to urn:d.
            const string doc = "doc=<r xmlns:p=\"urn:p\" xmlns=\"urn:d\"><p:v>root</p:v><w>default</w></r>";
            // UseRootNodeNamespaces=Yes makes the prefixes declared on the root usable in queries,
            // so p:v resolves.
            Assert.Equal("root", Session.Step<ExtractXml>(doc, "Query1=/*/p:v/text()", "UseRootNodeNamespaces=Yes").Output("Result1"));
            // An explicit NamespacePrefix and NamespaceUri pair binds d to the default namespace,
            // so d:r and d:w match.
            Assert.Equal("default", Session.Step<ExtractXml>(doc, "Query1=/d:r/d:w/text()", "NamespacePrefix=d", "NamespaceUri=urn:d").Output("Result1"));
            // Without the root's namespaces the prefix is unknown.
            Assert.Equal("Fail", Session.Step<ExtractXml>(doc, "Query1=/*/p:v/text()").Outcome);
        }

        [Fact]
        public void BadXmlFails()
        {
            // An unclosed element, an unclosed input document, and a stylesheet whose xsl prefix
            // is never declared each end on Fail.
            Assert.Equal("Fail", Session.Step<ExtractXml>("doc=<a>", "Query1=/a").Outcome);
            Assert.Equal("Fail", Session.Step<XsltTransform>("InputDocument=<a>", "XsltDocument=" + Stylesheet).Outcome);
            Assert.Equal("Fail", Session.Step<XsltTransform>("InputDocument=<a/>", "XsltDocument=<xsl:stylesheet/>").Outcome);
        }

        /// <summary>
        /// Declares a greeting parameter that defaults to hello. It turns /a into an out element
        /// whose g attribute carries the parameter and whose text is the value of b.
        /// </summary>
        private const string Stylesheet =
            "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">" +
            "<xsl:param name=\"greeting\" select=\"'hello'\"/>" +
            "<xsl:template match=\"/a\"><out g=\"{$greeting}\"><xsl:value-of select=\"b\"/></out></xsl:template>" +
            "</xsl:stylesheet>";

        [Fact]
        public void TransformingXml()
        {
            // Only slot 2 is filled, with no slot 1, yet the parameter still applies, so parameter
            // slots are read one by one rather than stopping at the first gap.
            Scripter session = Session.Step<XsltTransform>("InputDocument=<a><b>x</b></a>", "XsltDocument=" + Stylesheet, "ParamName2=greeting", "ParamValue2=hi");
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("<out g=\"hi\">x</out>", session.Output("OutputDocument"));
            // Without a parameter the stylesheet's default stands.
            Assert.Equal("<out g=\"hello\">x</out>", Session.Step<XsltTransform>("InputDocument=<a><b>x</b></a>", "XsltDocument=" + Stylesheet, "ParamName1=greeting").Output("OutputDocument"));
        }

        /// <summary>
        /// Holds three Item entries, so the count is 3 and zero-based index 2 is c.
        /// </summary>
        private const string Selection = "Selection=<selection><items><Item>a</Item><Item>b</Item><Item>c</Item></items></selection>";

        [Fact]
        public void Selections()
        {
            // Given a one-item selection, GetSelectionKey returns that item as Key.
            Scripter session = Session.Step<GetSelectionKey>("Selection=<selection><items><Item>a</Item></items></selection>");
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("a", session.Output("Key"));
            Assert.Equal("3", session.Then<GetSelectionCount>(Selection).Output("Count"));
            // Index 2 picks c, the third item, so indexes count from zero.
            Assert.Equal("c", session.Then<GetSelectionAtIndex>(Selection, "Index=2").Output("Key"));
        }

        [Fact]
        public void SelectionsThatDoNotHoldTheItemAsked()
        {
            // GetSelectionKey fails on three items and on none, so it needs exactly one.
            // GetSelectionCount reports 0 for an empty items list and fails only when the root is
            // not selection.
            Assert.Equal("Fail", Session.Step<GetSelectionKey>(Selection).Outcome);
            Assert.Equal("Fail", Session.Step<GetSelectionKey>("Selection=<selection><items/></selection>").Outcome);
            Assert.Equal("Fail", Session.Step<GetSelectionCount>("Selection=<other/>").Outcome);
            Assert.Equal("0", Session.Step<GetSelectionCount>("Selection=<selection><items/></selection>").Output("Count"));
            // Index 3 is one past the last item and fails. A non-numeric Index such as first still
            // yields a.
            Assert.Equal("Fail", Session.Step<GetSelectionAtIndex>(Selection, "Index=3").Outcome);
            Assert.Equal("a", Session.Step<GetSelectionAtIndex>(Selection, "Index=first").Output("Key"));
        }
    }
}
