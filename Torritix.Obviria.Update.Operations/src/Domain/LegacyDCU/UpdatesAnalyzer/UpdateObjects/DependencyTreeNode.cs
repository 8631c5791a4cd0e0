using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    /// <summary>
    /// Node Structure for uDepTempInfo
    /// COntains Updates Id and its parent nodes
    /// </summary>
    public class DependencyTreeNode
    {
        /// <summary>
        /// The parent, root and child links are lists, so a node can have more than one parent or
        /// root.
        /// </summary>
        private string _componentID;
        private List<DependencyTreeNode> _rootComponentNode;
        private List<DependencyTreeNode> _parentDependencyComponent;
        private List<DependencyTreeNode> _childDependencyComponents;
        private ComponentInfo _component; //component read from catalog

        public DependencyTreeNode(ComponentInfo component, string identifier)
        {
            Component = component;
            ComponentID = identifier;
            ParentDependencyComponent = null;
            // ParentDependencyComponent stays null for a root node.
            ChildDependencyComponents = new List<DependencyTreeNode>();
        }

        /// <summary>
        ///     Arguments Passed to Build a Dependencynode
        ///     ComponentId (updateid) - Component from Catalog
        ///     Parent - Parent Node
        ///     RootComponentId (updateid) - Root Component Node
        ///     Additional ChildDependencyComponents' nodes
        ///     input Component Info
        /// </summary>
        public DependencyTreeNode(ComponentInfo component, string identifier, List<DependencyTreeNode> parent, List<DependencyTreeNode> root = null, List<DependencyTreeNode> childDependencies = null)
        {
            Component = component;
            ComponentID = identifier;
            ParentDependencyComponent = parent;
            RootComponentNode = root;
            // ChildDependencyComponents may be null here, and AddChild on such a node would throw.
            ChildDependencyComponents = childDependencies;
        }

        /// <summary>
        /// Node Identifier -- UpdateId
        /// </summary>
        public string ComponentID
        {
            get { return _componentID; }
            set { _componentID = value; }
        }

        /// <summary>
        /// Root dependency component node
        /// </summary>
        public List<DependencyTreeNode> RootComponentNode
        {
            get { return _rootComponentNode; }
            set { _rootComponentNode = value; }
        }

        /// <summary>
        /// Parent dependency component node
        /// </summary>
        public List<DependencyTreeNode> ParentDependencyComponent
        {
            get { return _parentDependencyComponent; }
            set { _parentDependencyComponent = value; }
        }

        /// <summary>
        /// Child dependency component node
        /// </summary>
        public List<DependencyTreeNode> ChildDependencyComponents
        {
            get { return _childDependencyComponents; }
            set { _childDependencyComponents = value; }
        }

        /// <summary>
        /// Component from catalog
        /// </summary>
        public ComponentInfo Component
        {
            get { return _component; }
            set { _component = value; }
        }

        /// <summary>
        /// Add child to the node then return the added child node
        /// After adding the child the node will have
        /// its own componentID as parent and
        /// ChildComponentID as its child
        /// </summary>
        /// <param name="childComponent">component to add as child</param>
        /// <param name="identifier">id of the child component</param>
        /// <param name="childComponentDependencies"></param>
        /// <param name="rootcomponent">root component nodes</param>
        /// <returns></returns>
        public DependencyTreeNode AddChild(ComponentInfo childComponent, string identifier, List<DependencyTreeNode> childComponentDependencies, List<DependencyTreeNode> rootcomponent)
        {
            // The new child gets a fresh parent list holding only this node.
            DependencyTreeNode newChild = null;
            List<DependencyTreeNode> parentDependencyComponent = new List<DependencyTreeNode>();
            parentDependencyComponent.Add(this);
            newChild = new DependencyTreeNode(childComponent, identifier, parentDependencyComponent, rootcomponent, childComponentDependencies);
            ChildDependencyComponents.Add(newChild);
            return newChild;
        }
    }

    public static class DependencyUtils
    {
        /// <summary>
        /// Depth-first, pre-order walk of the descendants, not including the node itself; it has no
        /// cycle guard.
        /// </summary>
        public static IEnumerable<DependencyTreeNode> GetFlattenedTreeNodes(this DependencyTreeNode node)
        {
            if (node != null && node.ChildDependencyComponents != null && node.ChildDependencyComponents.Count > 0)
            {
                foreach (var child in node.ChildDependencyComponents)
                {
                    yield return child;

                    foreach(var grandchild in child.GetFlattenedTreeNodes())
                    {
                        yield return grandchild;
                    }
                }

            }
        }
    }
}
