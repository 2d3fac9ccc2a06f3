/*
 * Contract for a list label that can be selected, focused and expanded, and that responds to keys
 * and mouse input. T types only ParentCategoryLabel. All four events pass an
 * IListableLabel<TaskCategoryLabelViewModel> whatever T is, so every handler receives that label
 * type.
 */
using System;

namespace NorroRa.Pages
{
    public interface IListableLabel<T>
    {
        T ParentCategoryLabel { get; }

        event Action<IListableLabel<TaskCategoryLabelViewModel>> GotFocus;
        event Action<IListableLabel<TaskCategoryLabelViewModel>> MouseDown;
        event Action<IListableLabel<TaskCategoryLabelViewModel>> RequestedEdit;
        event Action<IListableLabel<TaskCategoryLabelViewModel>> RequestedDelete;

        bool IsSelected { get; set; }
        bool IsFocused { get; set; }
        bool IsInitialized { get; set; }
        bool IsExpanded { get; set; }

        void OnFocusChanged();
        void OnEnter();
        void OnDelete();
        void OnKeybindT();
        void OnKeybindR();
        void OnMouseDown();
    }
}
