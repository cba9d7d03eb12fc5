/*
 * Models one menu entry for binding. Caption, check state, image, description and tag raise
 * PropertyChanged only when the value really changes. IsVisible and IsEnabled are computed, so the
 * constructor and the Command setter forward change events to keep bindings current. These events
 * come from the two condition sets and from the command's CanExecuteChanged. Invoke flips the
 * check mark of checkable entries before running the command, and a shared static instance marks
 * separators.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

using Evvovio.Core;
using Evvovio.Core.Conditions;

namespace Evvovio.UI.Wpf.ViewModels;

public class MenuViewModel : NotifyPropertyChangedBase
{
    private string      caption;
    private bool        isChecked;
    private bool        isCheckable;
    private ICommand    command;
    private object      commandParameter;
    private ImageSource image;
    private string      description;
    private object      tag;

    public MenuViewModel()
    {
        // IsEnabled and IsVisible have no backing field, so a change in a condition's state must
        // be reported here under their names.
        EnabledCondition.PropertyChanged += (s, e) => { OnPropertyChanged(nameof(IsEnabled)); };

        VisibleCondition.PropertyChanged += (s, e) => { OnPropertyChanged(nameof(IsVisible)); };
    }

    public AndCondition VisibleCondition { get; } = new();

    public AndCondition EnabledCondition { get; } = new();

    public bool CloseMenuOnClick { get; set; } = true;

    public IList<MenuViewModel> Children { get; set; } = new ObservableCollection<MenuViewModel>();

    public string Caption
    {
        get { return caption; }
        set
        {
            if (caption != value)
            {
                caption = value;
                OnPropertyChanged(nameof(Caption));
            }
        }
    }

    public bool IsChecked
    {
        get { return isChecked; }
        set
        {
            if (isChecked != value)
            {
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
    }

    public bool IsCheckable
    {
        get { return isCheckable; }
        set
        {
            if (isCheckable != value)
            {
                isCheckable = value;
                OnPropertyChanged(nameof(IsCheckable));
            }
        }
    }

    public bool IsVisible => VisibleCondition.State;

    /// <summary>
    /// False when the condition set is false; with a command, also false while CanExecute returns
    /// false for the effective parameter, which is this entry when none is set.
    /// </summary>
    public bool IsEnabled => EnabledCondition.State && (Command == null || Command.CanExecute(CommandParameter));

    public string Description
    {
        get { return description; }
        set
        {
            if (description != value)
            {
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
    }

    public ImageSource Image
    {
        get { return image; }
        set
        {
            if (image != value)
            {
                image = value;
                OnPropertyChanged(nameof(Image));
            }
        }
    }

    public ICommand Command
    {
        get { return command; }
        set
        {
            if (command != value)
            {
                // The old command is unhooked before the swap so that it stops raising IsEnabled
                // changes on an entry it no longer belongs to.
                if (command != null)
                    command.CanExecuteChanged -= Command_CanExecuteChanged;

                command = value;

                if (command != null)
                    command.CanExecuteChanged += Command_CanExecuteChanged;

                OnPropertyChanged(nameof(Command));
            }
        }
    }

    public object CommandParameter
    {
        // Falls back to the entry itself, so the command gets a non-null parameter telling it
        // which menu item fired.
        get { return commandParameter ?? this; }
        set
        {
            if (commandParameter != value)
            {
                commandParameter = value;
                OnPropertyChanged(nameof(CommandParameter));
            }
        }
    }

    public object Tag
    {
        get { return tag; }
        set
        {
            if (tag != value)
            {
                tag = value;
                OnPropertyChanged(nameof(Tag));
            }
        }
    }

    public bool IsSeperator { get; private set; }

    public void Invoke()
    {
        // Toggled before Execute, so the command sees the new checked state.
        if (IsCheckable) IsChecked = !IsChecked;

        command?.Execute(CommandParameter);
    }

    private void Command_CanExecuteChanged(object sender, EventArgs e)
    {
        OnPropertyChanged(nameof(IsEnabled));
    }

    /// <summary>
    /// One instance shared by all menus; since IsSeperator has a private setter, code outside this
    /// class gets a separator only through this property.
    /// </summary>
    public static MenuViewModel Separator { get; } = new()
    {
        IsSeperator = true
    };
}
