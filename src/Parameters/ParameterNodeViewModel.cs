/*
 * Provides tree nodes for the parameter hierarchy. A category node builds its children lazily,
 * subcategories first and then its parameters. A parameter node is a leaf that shows its
 * parameter's Expression as tooltip and in semibold.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using PwdiProject;
using PwdiProjectPresentation.NodeViewModels;

namespace PwdiProjectPresentation.Parameters
{
    public class ParameterNodeVm : BaseTreeNodeVm
    {
        protected ParameterBase _param;
        /// <summary>
        /// The constructor is internal, so only this assembly creates parameter nodes, for example
        /// through CategoryNodeVm.Children.
        /// </summary>
        internal ParameterNodeVm(BaseTreeNodeVm parent, ParameterBase p) : base(parent, p)
        {
            _param = p;
            ToolTip = p.Expression;
            FontWeight = FontWeights.SemiBold;
        }

        public override ObservableCollection<BaseTreeNodeVm> Children { get { return null; } }

        /// <summary>
        /// Re-read from the parameter on every access. With the base implementation, a parameter
        /// named Width gives "$Width$".
        /// </summary>
        public string Expression { get { return _param.Expression; } }
    }

    public class CategoryNodeVm : BaseTreeNodeVm
    {
        protected CategoryBase _cat;
        public CategoryNodeVm(BaseTreeNodeVm parent, CategoryBase c) : base(parent, c)
        {
            _cat = c;
            ToolTip = c.Name;
        }

        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                // Built once. Categories added to _cat later do not appear until _children is
                // reset.
                if (_children == null)
                {
                    _children = new ObservableCollection<BaseTreeNodeVm>();
                    foreach (var cat in _cat.Categories)
                        _children.Add(new CategoryNodeVm(this, cat));
                    foreach (var param in _cat.Parameters)
                        _children.Add(new ParameterNodeVm(this, param));
                }
                return _children;
            }
        }
    }
}
