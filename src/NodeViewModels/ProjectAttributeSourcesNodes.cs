/*
 * Provides two tree nodes for the project's attribute sources: a folder node that lists every
 * ProjectAttributesSource of the project, and a leaf node per source with Edit and Delete. The
 * folder's two create commands differ only in how the editor view model is first filled, through
 * BrowsePwCmdExecute or BrowseConnectCmdExecute. Both lock the project, create a source with a new
 * Guid, and open the editor window only if the browse produced a valid source. On OK they add the
 * source to the project and append a leaf node to the existing child list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Microsoft.WindowsAzure.Storage.Auth.Protocol;
using PwdiProject;
using PwdiProjectPresentation.Editors;

// ReSharper disable once CheckNamespace
namespace PwdiProjectPresentation.NodeViewModels
{
    public class ProjectAttributeSrcsVm : BaseTreeNodeWithCommandsVm
    {
        public ProjectAttributeSrcsVm(BaseTreeNodeWithCommandsVm parent,
           ProjectPresentationDocument.IProjectHolder ph)
            : base(parent, null, ph)
        {
            Image = "/PwdiProjectPresentation;component/Images/Attrsrc16.png";
            // Both create commands depend only on ObservableCommand.Observer, so the menu can be
            // built here without any project data.
            UpdateContextMenu();
        }

        /// <summary>
        /// Both create entries use CommandId.Create and carry this node's Object as their
        /// parameter.
        /// </summary>
        protected override void UpdateContextMenu()
        {
            _contextMenuItems = new List<ContextMenuItem>
            {
                 new ContextMenuItem
                {
                    Name = LocalizedStrings.ProjectAttributeSrcsVm_UpdateContextMenu_Create_from_Work_Area___,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(CreateFromWorkAreaCmdCanExecute, CreateFromWorkAreaCmdExecute,
                        Object, CommandId.Create)
                },
                new ContextMenuItem
                {
                    Name = LocalizedStrings.ProjectAttributeSrcsVm_UpdateContextMenu_Create_from_ProjectWise_Project___,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(CreateFromConnectCmdCanExecute, CreateFromConnectCmdExecute,
                        Object, CommandId.Create)
                }
                
            };
            base.UpdateContextMenu();
        }

        public void CreateFromWorkAreaCmdExecute(object parameter)
           {
               using (new ScopesLogger())
               using (var locker = new ProjectLocker(_ph.ProjectDocument))
               {
                   if (!locker.Locked)
                   {
                       Messages.Ump.Provider.MsgBox(
                           LocalizedStrings.EnviromentMappingsNodeViewModel_ImportCmdExecute_Cannot_lock_project,
                           LocalizedStrings.EnviromentMappingsNodeViewModel_CreateCmdExecute_Create_Mapping,
                           MessageBoxButton.OK, MessageBoxImage.Error);
                       return;
                   }

                   // The Id is assigned before the source is added anywhere, so the source already
                   // has its identity when the project and the child node receive it.
                   var projVm = new ProjectAttrSourceEditorViewModel
                   {
                       ProjectAttrSource = new ProjectAttributesSource {Id = Guid.NewGuid() }
                   };
                   // The browse runs before any window is shown. If it does not produce a valid
                   // source, nothing is added and the lock is released on leaving the using block.
                   projVm.BrowsePwCmdExecute(null);
              
                   if (projVm.IsValidSource)
                   {
                       var win = new ProjectAttrSourceWindow(null)
                       {
                           ProjectAttrSourceEditorViewModel = projVm
                       };
                       if (win.ShowDialog() == true)
                       {
                            // The source is added to the project first, then NeedUpdate is set,
                            // then a node is appended to the existing collection. The collection
                            // change updates the tree without rebuilding the other child nodes.
                            _ph.ProjectDocument.Project.Add(projVm.ProjectAttrSource);
                    locker.NeedUpdate = true;
                           _children.Add(new ProjectAttributeSourceVm(this, projVm.ProjectAttrSource, _ph));

                           OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                       }

                    }
               }
           }

        /// <summary>
        /// Both create commands are enabled only while the static ObservableCommand.Observer is
        /// set.
        /// </summary>
        public bool CreateFromWorkAreaCmdCanExecute(object parameter)
        {
            return ObservableCommand.Observer != null;
        }

        public void CreateFromConnectCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            using (var locker = new ProjectLocker(_ph.ProjectDocument))
            {
                if (!locker.Locked)
                {
                    Messages.Ump.Provider.MsgBox(
                        LocalizedStrings.EnviromentMappingsNodeViewModel_ImportCmdExecute_Cannot_lock_project,
                        LocalizedStrings.EnviromentMappingsNodeViewModel_CreateCmdExecute_Create_Mapping,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                var projVm = new ProjectAttrSourceEditorViewModel
                {
                    ProjectAttrSource = new ProjectAttributesSource { Id = Guid.NewGuid() }
                };
                // This is the only step that differs from CreateFromWorkAreaCmdExecute.
                projVm.BrowseConnectCmdExecute(null);

                if (projVm.IsValidSource)
                {
                    var win = new ProjectAttrSourceWindow(null)
                    {
                        ProjectAttrSourceEditorViewModel = projVm
                    };
                    if (win.ShowDialog() == true)
                    {
                        _ph.ProjectDocument.Project.Add(projVm.ProjectAttrSource);
                        locker.NeedUpdate = true;
                        _children.Add(new ProjectAttributeSourceVm(this, projVm.ProjectAttrSource, _ph));

                        OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                    }

                }
            }
        }

        public bool CreateFromConnectCmdCanExecute(object parameter)
        {
            return ObservableCommand.Observer != null;
        }

        public override string Name
        {
            get { return LocalizedStrings.ProjectAttributeSrcsVm_Name_Attribute_sources; }
            set { }
        }

        /// <summary>
        /// Built once from the project's ProjectAttributesSources. Later additions go through
        /// _children.Add in the create commands.
        /// </summary>
        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new ObservableCollection<BaseTreeNodeVm>(
                        _ph.ProjectDocument.Project.ProjectAttributesSources.Select(pas => new ProjectAttributeSourceVm(this, pas, _ph)));
                }
                
                return _children;
            }
        }
    }

    public class ProjectAttributeSourceVm : BaseTreeNodeWithCommandsVm
    {
        public ProjectAttributeSourceVm(BaseTreeNodeWithCommandsVm parent,
            ProjectAttributesSource pas, ProjectPresentationDocument.IProjectHolder ph)
            : base(parent, pas, ph)
        {
            Image = "/PwdiProjectPresentation;component/Images/Attrsrc16.png";
        }

        /// <summary>
        /// Edit is wired to the Rename command pair under CommandId.Edit, and Delete to the Delete
        /// pair.
        /// </summary>
        protected override void UpdateContextMenu()
        {
            _contextMenuItems = new List<ContextMenuItem>
            {
                new ContextMenuItem
                {
                    Name = LocalizedStrings.MappingNodeViewModel_UpdateContextMenu_Edit___,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(RenameCmdCanExecute, RenameCmdExecute,
                        Object, CommandId.Edit)
                },
                new ContextMenuItem
                {
                    Name = LocalizedStrings.MappingNodeViewModel_UpdateContextMenu_Delete,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(DeleteCmdCanExecute, DeleteCmdExecute,
                        Object, CommandId.Delete)
                }
            };
            base.UpdateContextMenu();
        }

        /// <summary>
        /// Removes the wrapped source from the project. Returning true reports the deletion as
        /// handled.
        /// </summary>
        protected override bool HandleDeleteThisItem()
        {
            var pas = Object as ProjectAttributesSource;
            _ph.ProjectDocument.Project.Remove(pas);
            return true;
        }

        /// <summary>
        /// Each read builds a new window whose editor view model is given this node's source.
        /// </summary>
        protected override System.Windows.Window EditorDialog
        {
            get
            {
                return new ProjectAttrSourceWindow(null)
                {
                    ProjectAttrSourceEditorViewModel = new ProjectAttrSourceEditorViewModel()
                    {
                        ProjectAttrSource = Object as ProjectAttributesSource
                    }
                };
            }
        }

        /// <summary>
        /// A source is a leaf, so it has no children.
        /// </summary>
        public override ObservableCollection<BaseTreeNodeVm> Children { get { return null; } }

    }

}
