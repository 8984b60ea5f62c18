/*
 * Defines one step of a wizard graph: a view model type name plus a table from action names to
 * following nodes, with the shared FinishNode marking the end. GetContent creates the view model
 * by reflection on first use, passing the window to its constructor, and caches it so that later
 * calls return the same instance.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Wizard
{
    public class WizardNode
    {
        public static WizardNode FinishNode = new WizardNode();
        
        public WizardNode(string nodeType)
        {
            Validate.ParamNotNull(nodeType, "nodeType");
            NodeType = nodeType;
            Navigation = new Dictionary<string, WizardNode>();
        }

        private WizardNode()
        {
        }
                
        public string NodeType { get; private set; }

        public Dictionary<string, WizardNode> Navigation { get; private set; }

        public NavigationViewModel GetContent(WizardWindow parentWizard)
        {
            ValidateConstruction();

            if (this == FinishNode)
            {
                throw new InvalidOperationException("Cannot call GetContent on FinishNode instance");
            }

            if (Content == null)
            {
                // NodeType must be a name that Type.GetType can resolve, and the type needs a
                // constructor that accepts the wizard window.
                var type = Type.GetType(NodeType);
                Content = (NavigationViewModel)Activator.CreateInstance(type, parentWizard);
            }

            return Content;
        }

        private NavigationViewModel Content { get; set; }

        private void ValidateConstruction()
        {
            Validate.AssertNotNull(NodeType);
        }
    }
}
