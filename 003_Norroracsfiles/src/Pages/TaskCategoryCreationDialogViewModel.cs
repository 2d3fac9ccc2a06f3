using Stylet;
using System;
using System.Linq;
using System.Collections.Generic;
using NorroRa.Models;

namespace NorroRa.Pages
{
	/// <summary>
	/// The viewmodel for the dialog that is shown when the user creates, or
	/// edits an existing task category
	/// </summary>
	public class TaskCategoryCreationDialogViewModel : Screen
	{
		/// <summary>
		/// The window manager used to show dialogs from this viewmodel
		/// </summary>
		private IWindowManager windowManager;

		/// <summary>
		/// The profile manager that contains the list of categories
		/// </summary>
		private ProfileManager profileManager;

		/// <summary>
		/// The category being edited
		/// </summary>
		private TaskCategory category;

		/// <summary>
		/// Notifies whether an existing category is being edited or not
		/// </summary>
		private bool _isEditingExistingCategory;

		/// <summary>
		/// Gets or sets the value that notifies whether an existing category is being
		/// edited or not
		/// </summary>
		public bool IsEditingExistingCategory
		{
			get 
			{
				return _isEditingExistingCategory;
			}
			private set
			{
				SetAndNotify(ref _isEditingExistingCategory, value);
			}
		}

		/// <summary>
		/// Gets or sets a list of categories
		/// </summary>
		public BindableCollection<TaskCategory> Categories { get; set; }

		/// <summary>
		/// The name of the task category
		/// </summary>
		private string _name;

		/// <summary>
		/// Gets or sets the name of the task category
		/// </summary>
		public string Name 
		{
			get 
			{
				return _name;
			}
			set
			{
				SetAndNotify(ref _name, value);
				// CanConfirmCreateCategory and ShowInvalidCategoryNameMessage depend on Name, so
				// bindings to them are refreshed as well.
				this.NotifyOfPropertyChange("CanConfirmCreateCategory");
				this.NotifyOfPropertyChange("ShowInvalidCategoryNameMessage");
			}
		}

		/// <summary>
		/// The category that is currently selected as the parent of the task category
		/// </summary>
		private TaskCategory _selectedCategory;

		/// <summary>
		/// Gets or sets the category that is currently selected as the parent of the task category
		/// </summary>
		public TaskCategory SelectedCategory
		{
			get 
			{
				return _selectedCategory;
			}
			set
			{
				SetAndNotify(ref _selectedCategory, value);
				// Both derived properties also depend on the selected parent.
				this.NotifyOfPropertyChange("CanConfirmCreateCategory");
				this.NotifyOfPropertyChange("ShowInvalidCategoryNameMessage");
			}
		}

		/// <summary>
		/// Gets the previous parent of the category being edited
		/// </summary>
		public TaskCategory PreviousParent { get; private set; }

		/// <summary>
		/// Gets a value that shows the invalid category name message when 
		/// the entered name can not be confirmed.
		/// </summary>
		public bool ShowInvalidCategoryNameMessage
		{
			get 
			{ 
				// Keeping the edited category's own name never shows the message, even though
				// IsDuplicateCategoryName reports that name as taken.
				if(IsEditingExistingCategory)
				{
					if(Name == category?.Name)
					{
						return false;
					}
				}
				// An empty name disables confirm without showing the message.
				return !(CanConfirmCreateCategory) && !(String.IsNullOrEmpty(Name)); 
			}
		}

		/// <summary>
		/// The viewmodel for the dialog that is shown when creating, or editing
		/// a category for a task.
		/// </summary>
		public TaskCategoryCreationDialogViewModel()
		{
			// Sample values for an instance built without managers. Categories stays null here.
			Name = "Test Category";
			IsEditingExistingCategory = true;
		}

		/// <summary>
		/// The viewmodel for the dialog that is shown when creating, or editing
		/// a category for a task.
		/// </summary>
		/// <param name="windowManager">The window manager</param>
		/// <param name="profileManager">The profile manager</param>
		public TaskCategoryCreationDialogViewModel(IWindowManager windowManager, ProfileManager profileManager)
		{
			this.windowManager = windowManager;
			this.profileManager = profileManager;
			Categories = new BindableCollection<TaskCategory>();
			InitializedCategories();
		}
				
		/// <summary>
		/// Confirms the dialog
		/// </summary>
		public void ConfirmCreateCategory()
		{
			// Stylet uses CanConfirmCreateCategory as the guard for this action, so it runs only
			// while that property is true.
			this.RequestClose(true);
		}

		/// <summary>
		/// Fills the category list from the profile manager, sorted by name,
		/// with a "None" entry first that is selected.
		/// </summary>
		private void InitializedCategories()
		{
			var objectList = profileManager.ActiveProfile.TaskManager.TaskCategories.ToList();
			// Drops the first category with a null ID. The "None" entry added below also has a
			// null ID and stands for having no parent. If no category has a null ID, Remove(null)
			// leaves the list unchanged.
			var removing = objectList.FirstOrDefault(x => x.ID == null);
			objectList.Remove(removing);
			objectList = objectList
						.OrderBy(x => x.Name, new NaturalComparer())
						.ToList();
			TaskCategory noneCategory = new TaskCategory(null, null, "None");
			// Inserted after sorting, so "None" is always first.
			objectList.Insert(0, noneCategory);
			Categories.Clear();
			Categories.AddRange(objectList);
			SelectedCategory = noneCategory;
		}

		/// <summary>
		/// Gets a list of all descendant categories based on a given category.
		/// </summary>
		/// <param name="category">The parent category</param>
		/// <returns>The list of descendant categories</returns>
		public List<TaskCategory> GetDescendantCategories(TaskCategory category)
		{
			List<TaskCategory> descendantCategories = new List<TaskCategory>();
			List<TaskCategory> groupingList = new List<TaskCategory>();

			// Algorithm based on the breadth first search of a tree.
			// Goes through each child category list, adds each item
			// on the list to both queues.
			// Removes the child list from the first queue, and then
			// repeats the process until the first queue is empty.
			groupingList.Add(category);
			// Each pass takes the front of the queue and appends that category's children.
			// Example: if A has children B and C, and B has child D, the result for A is B, C, D.
			while(groupingList.Count > 0)
			{
				foreach(TaskCategory childCategory in groupingList[0].ChildCategories)
				{
					descendantCategories.Add(childCategory);
					groupingList.Add(childCategory);
				}
				groupingList.RemoveAt(0);
			}
			return descendantCategories;
		}

		/// <summary>
		/// Edits an existing category on the profile manager
		/// </summary>
		/// <param name="category">The category to edit</param>
		public void EditCategory(TaskCategory category)
		{
			// Set before the null check, so even a null argument leaves the dialog in edit mode.
			this.IsEditingExistingCategory = true;

			// If no category is given, just return.
			if (category == null)
			{
				return;
			}

			// Keep track of the category being edited
			// until the changes are confirmed in the dialog window.
			this.category = category;

			// If the currently edited category has a parent,
			// then remove the children categories with the parent,
			// so you can not mark the parent as a child of its own child category.
			// Also removes the currently edited category from
			// the list so we do not select it as the selected value,
			// because we do not want to make a category the parent
			// of itself.
			Categories.Remove(category);
			Categories.RemoveRange(GetDescendantCategories(category));

			// The textbox prefills with the current name of the category being edited
			Name = category.Name;

			// The dropdown menu has the selected item as the parent of the category
			// being edited.
			TaskCategory parent = Categories
										.FirstOrDefault(x => x.ID == (category.ParentID));

			// If an existing parent is found, select it
			// in the combobox.
			if (parent != null)
			{
				// For a top-level category, ParentID is null and matches the "None" entry, so None
				// becomes the previous parent.
				PreviousParent = parent;
				SelectedCategory = parent;
			}
		}

		/// <summary>
		/// Gets a value determining whether the user can create a new task category given
		/// the current values within the view model.
		/// </summary>
		public bool CanConfirmCreateCategory
		{
			get 
			{
				// If the name is not valid, return false
				if (!String.IsNullOrEmpty(Name) && IsCategoryNameValid())
				{
					if(IsEditingExistingCategory)
					{
						// This is also true when the name is left unchanged, so an unchanged name
						// can be confirmed only with a new parent. SelectedCategory must not be
						// null here.
						if (IsDuplicateCategoryName())
						{
							// When the name is taken, the category can only be
							// confirmed if the selected parent has changed.
							return SelectedCategory.ID != category?.ParentID;
						}
						return true;
					}
					return !(IsDuplicateCategoryName());
				}
				return false;
			}
		}

		/// <summary>
		/// Gets a value determining whether the name for the category is
		/// a valid name.
		/// </summary>
		/// <returns>Whether the name is valid</returns>
		private bool IsCategoryNameValid()
		{
			// Names of 200 characters or more are rejected; 199 is the longest accepted.
			return Name.Length < 200;
		}

		/// <summary>
		/// Gets a value determining whether the name for the category is
		/// a duplicate name.
		/// </summary>
		private bool IsDuplicateCategoryName()
		{
			// Creates a list of all category names so we can detect if
			// there is a duplicate name.
			List<string> categoryNames = new List<string>();

			// Loops through all the categories in the task manager
			// and stores their name property in a list.
			foreach (TaskCategory item in profileManager.ActiveProfile.TaskManager.TaskCategories)
			{
				categoryNames.Add(item.Name);
			}

			// If editing an existing category, remove the current category
			// so we can see if the new name is the same name as the category.
			if (IsEditingExistingCategory && category != null)
			{
				// An exact, case-sensitive match with the edited category's own name counts as a
				// duplicate.
				if (Name == category.Name)
				{
					return true;
				}
				// Removes only the first entry with that name, so another category sharing the
				// name still counts.
				categoryNames.Remove(category.Name);
			}
			
			// Checks if the list contains any elements that are the same as the Name's value,
			// if it contains at least one, then it returns true because we do not want
			// a duplicate category name created.
			return categoryNames.Contains(Name, new StringToLowerComparer());	
		}

		/// <summary>
		/// Gets or sets whether the border should flash
		/// </summary>
		private bool _flashAlertBorder;

		/// <summary>
		/// Gets or sets whether the border should flash
		/// </summary>
		public bool FlashAlertBorder
		{
			get
			{
				return _flashAlertBorder;
			}
			set
			{
				// Notifies on every set, even when the value is unchanged, unlike SetAndNotify.
				_flashAlertBorder = value;
				this.NotifyOfPropertyChange("FlashAlertBorder");
			}
		}

		/// <summary>
		/// Triggers the alert event to make the border flash
		/// </summary>
		public void TriggerFlashAlertBorder()
		{
			// Never reset to false here. Each call still raises a notification, because the setter
			// always notifies.
			FlashAlertBorder = true;
		}
	}
}
