/*
 * Base of the browser tree's nodes. Each node holds its parent, the object it shows, and display
 * state that raises PropertyChanged only on a real change. Subclasses build Children lazily into
 * the shared _children field and return null for leaves. After a project reload, UpdateChildren
 * swaps the node's object for the reloaded instance with the same Id, so the node keeps pointing
 * at current objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using PwdiProject;

namespace PwdiProjectPresentation.NodeViewModels
{
    /// <summary>
    /// A node of the browser's tree, showing one object.
    /// </summary>
    public abstract class BaseTreeNodeVm : PropertyObservable
    {
        protected internal BaseTreeNodeVm _parent;
        protected internal ObservableCollection<BaseTreeNodeVm> _children;
        private string _name;
        private string _toolTip;
        private string _image;
        private string _margin;
        private FontWeight _fontWeight = FontWeights.Normal;
        private bool _isActive;

        protected BaseTreeNodeVm(BaseTreeNodeVm parent, NamedObject obj)
        {
            _parent = parent;
            Object = obj;
            // The name is copied once; a null object leaves it null, and later renames of the
            // object don't reach the node by themselves.
            _name = obj?.Name;
        }

        public NamedObject Object { get; protected set; }
        public BaseTreeNodeVm Parent { get { return _parent; } }

        /// <summary>
        /// Null for a leaf; built on first read where there are children, rebuilt after _children is cleared.
        /// </summary>
        public abstract ObservableCollection<BaseTreeNodeVm> Children { get; }

        public virtual string Name
        {
            get { return _name; }
            set { Set(ref _name, value, nameof(Name)); }
        }

        public string ToolTip { get { return _toolTip; } set { Set(ref _toolTip, value, nameof(ToolTip)); } }
        public string Image { get { return _image; } set { Set(ref _image, value, nameof(Image)); } }
        public string Margin { get { return _margin; } set { Set(ref _margin, value, nameof(Margin)); } }
        public FontWeight FontWeight { get { return _fontWeight; } set { Set(ref _fontWeight, value, nameof(FontWeight)); } }
        public bool IsActive { get { return _isActive; } set { Set(ref _isActive, value, nameof(IsActive)); } }

        /// <summary>
        /// These mapping flags are plain auto-properties, so changing them raises no
        /// PropertyChanged and bindings won't see the change.
        /// </summary>
        public bool IsPwMapped { get; set; }
        public bool IsLocalMapped { get; set; }
        public bool IsRsMapped { get; set; }
        public bool IsA360Mapped { get; set; }
        public bool IsProjectShareMapped { get; set; }

        /// <summary>
        /// Runtime type name of the shown object, for example ProjectFolder for a folder node; null
        /// when there is no object.
        /// </summary>
        public virtual string ObjectType { get { return Object?.GetType().Name; } }

        /// <summary>
        /// Refreshes what the node shows of its object.
        /// </summary>
        public virtual void UpdateItemView()
        {
        }

        /// <summary>
        /// Takes the node's object from the reloaded objects, by Id.
        /// </summary>
        public virtual void UpdateChildren(Dictionary<Guid, NamedObject> actualObjects)
        {
            NamedObject obj;
            // A node without an object, or whose Id is missing from the reloaded set, keeps its
            // current object.
            if (Object != null && actualObjects.TryGetValue(Object.Id, out obj))
                Object = obj;
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // An equal value, including null over null, raises nothing.
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
