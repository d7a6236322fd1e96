/*
 * Exercises FileTree and its nodes with '/' as separator. It covers creating, finding, renaming,
 * moving, deleting and listing nodes, paths that name no node, and the rule that a name is unique
 * in a folder regardless of case.
 */
using Xunit;
using ZwBase;

using QualaTor.File;

namespace QualaTor.Tests
{
    /// <summary>
    /// The file tree and its nodes.
    /// </summary>
    public class FileTreeTests
    {
        static FileTree NewTree()
        {
            FileTree tree = new FileTree(new DirectoryNode(null, "root"));
            tree.PathSeparator = '/';
            return tree;
        }

        [Fact]
        public void CreateFindRenameMoveDeleteAndList()
        {
            FileTree tree = NewTree();
            // A LocalFile with no device is enough, since the tree places a file by its Path and
            // name.
            IFile deep = new LocalFile(null, "a/b", "x.txt");
            IFile top = new LocalFile(null, "", "r.txt");

            DirectoryNode b = tree.CreateDirectory("a/b");
            // CreateFile puts the file under the folder that already exists for its path, not
            // under a new one.
            Assert.Same(b, tree.CreateFile(deep).Parent);
            tree.CreateFile(top);

            // Lookups ignore case.
            Assert.Same(deep, tree.FindFile("A/B/X.TXT"));
            Assert.Same(b, tree.FindDirectory("a/b"));
            Assert.Equal(NodeType.File, tree.GetNodeType("a/b/x.txt"));
            Assert.Equal(NodeType.Directory, tree.GetNodeType("a"));
            Assert.Equal(NodeType.NotFound, tree.GetNodeType("a/x.txt"));
            Assert.True(tree.FindNode("a/b/x.txt").IsFile);
            // The test requires this order: the file at the root comes before the deeper one.
            Assert.Equal(new[] { top, deep }, tree.GetAllFiles());

            // Renaming a folder carries its contents, so the file is then found under a/c.
            Assert.True(tree.FindNode("a/b").Rename("c"));
            Assert.Same(deep, tree.FindFile("a/c/x.txt"));
            Assert.Null(tree.FindNode("a/b"));
            Assert.Equal("a/c/x.txt", tree.FindNode("a/c/x.txt").GetNodePath('/'));

            // MoveNode returns the moved node, whose path then reflects the new parent.
            FileSystemNode moved = tree.MoveNode(tree.FindNode("a/c/x.txt"), tree.CreateDirectory("e"));
            Assert.Same(deep, tree.FindFile("e/x.txt"));
            Assert.Null(tree.FindNode("a/c/x.txt"));
            Assert.Equal("e/x.txt", moved.GetNodePath('/'));
            Assert.True(moved.Rename("y.txt"));
            Assert.Same(deep, tree.DeleteFile("e/y.txt"));
            Assert.Null(tree.FindFile("e/y.txt"));
            Assert.Same(top, tree.DeleteFile(top));
            // Deleting "a" takes its emptied subfolder c with it.
            tree.DeleteDirectory("a");
            Assert.Null(tree.FindDirectory("a"));
            Assert.Empty(tree.GetAllFiles());
        }

        [Fact]
        public void PathsThatNameNoNodeFindNothing()
        {
            FileTree tree = NewTree();
            tree.CreateFile(new LocalFile(null, "a", "x.txt"));

            // The empty path finds the root, yet GetNodeType reports it NotFound.
            Assert.Same(tree.FindDirectory(""), tree.FindNode(""));
            Assert.Equal(NodeType.NotFound, tree.GetNodeType(""));
            // An empty segment between separators matches nothing.
            Assert.Null(tree.FindNode("a//x.txt"));
            // A path cannot pass through a file as if it were a folder.
            Assert.Null(tree.FindNode("a/x.txt/y"));
            Assert.Null(tree.FindFile("a"));
            Assert.Null(tree.FindDirectory("a/x.txt"));
            // A folder cannot be created where a file of that name stands; null is returned.
            Assert.Null(tree.CreateDirectory("a/x.txt"));
            Assert.Null(tree.DeleteFile("a"));
        }

        [Fact]
        public void NamesAreUniqueInAFolderWhateverTheirCase()
        {
            FileTree tree = NewTree();
            FileNode node = tree.CreateFile(new LocalFile(null, "a", "x.txt"));
            DirectoryNode a = tree.FindDirectory("a");

            // Adding a file whose path and name differ only in case returns the existing node
            // instead of a second one.
            Assert.Same(node, tree.CreateFile(new LocalFile(null, "A", "X.txt")));
            // A root file named "A" clashes with the folder "a", so CreateFile gives null.
            Assert.Null(tree.CreateFile(new LocalFile(null, "", "A")));
            // Renaming a node to a case variant of its own name is refused.
            Assert.False(node.Rename("X.TXT"));
            // AddSubNode throws on a clash instead of returning null, and the message names the
            // clashing name.
            LogicalException e = Assert.Throws<LogicalException>(() => a.AddSubNode(new DirectoryNode(a, "X.TXT")));
            Assert.Contains("X.TXT", e.Message);
            Assert.Single(a.GetFileNodes());
        }
    }
}
