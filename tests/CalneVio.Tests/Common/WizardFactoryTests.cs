/*
 * Tests XMLWizardFactory.CreateWizard, which reads a wizard description from a stream and returns
 * its root WizardNode. Nodes are declared first. NavigationGroup elements then link them by action
 * name, and a Finish navigation points at the shared WizardNode.FinishNode.
 */
using System;
using System.IO;
using System.Text;
using CalneVio.Common.Wizard;
using Xunit;

namespace CalneVio.Tests.Common
{
    public class WizardFactoryTests
    {
        private static WizardNode Create(string xml)
        {
            // The XML text is encoded as UTF-8 bytes because the factory reads from a stream.
            return XMLWizardFactory.CreateWizard(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        [Fact]
        public void BuildsTheNodeGraphAndFollowsABranchToTheFinish()
        {
            WizardNode root = Create(
                "<Wizard>" +
                "<Node Name='Welcome' Type='Pages.Welcome' IsRoot='true' />" +
                "<Node Name='Backup' Type='Pages.Backup' />" +
                "<Node Name='Restore' Type='Pages.Restore' />" +
                "<NavigationGroup Name='Welcome'>" +
                "<Navigation Action='Backup' Target='Backup' /><Navigation Action='Restore' Target='Restore' />" +
                "</NavigationGroup>" +
                "<NavigationGroup Name='Restore'><Navigation Action='Back' Target='Welcome' /><Navigation Action='Next' Finish='true' /></NavigationGroup>" +
                "</Wizard>");

            Assert.Equal("Pages.Welcome", root.NodeType);
            WizardNode restore = root.Navigation["Restore"];
            Assert.Equal("Pages.Restore", restore.NodeType);
            // Assert.Same requires the Back link to be the very root object and not a copy, so the
            // graph can loop.
            Assert.Same(root, restore.Navigation["Back"]);
            Assert.Same(WizardNode.FinishNode, restore.Navigation["Next"]);
            // A node with no NavigationGroup must still have a Navigation, which is empty.
            Assert.Empty(root.Navigation["Backup"].Navigation);
        }

        [Fact]
        public void RejectsANavigationToAnUndefinedNodeAndAMissingRoot()
        {
            // A Target that names an undeclared node must make building throw.
            Assert.Throws<InvalidOperationException>(() => Create(
                "<Wizard><Node Name='A' Type='T' IsRoot='true' />" +
                "<NavigationGroup Name='A'><Navigation Action='Next' Target='B' /></NavigationGroup></Wizard>"));
            // A wizard with no node marked IsRoot='true' must throw the same exception.
            Assert.Throws<InvalidOperationException>(() => Create("<Wizard><Node Name='A' Type='T' IsRoot='false' /></Wizard>"));
        }
    }
}
