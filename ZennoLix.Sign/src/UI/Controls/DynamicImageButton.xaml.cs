/*
 * An image-based clickable UserControl with two image properties, Source and MouseOverSource, that
 * raises a bubbling Click routed event when the left mouse button is released and also acts as an
 * ICommandSource. After raising Click it runs the bound Command, passing CommandTarget when the
 * command is a RoutedCommand. When Command changes, the property callback moves the
 * CanExecuteChanged subscription from the old command to the new one, and each later
 * CanExecuteChanged recomputes IsEnabled from the command's CanExecute answer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// Interaction logic for DynamicImageButton.xaml
    /// </summary>
    public partial class DynamicImageButton : UserControl, ICommandSource
    {
        #region Properties
        #region Dependency Property
        /// <summary>
        /// Both image properties are registered without metadata, so they start as null and raise
        /// no callback when changed.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(DynamicImageButton));
        public static readonly DependencyProperty MouseOverSourceProperty = DependencyProperty.Register("MouseOverSource", typeof(ImageSource), typeof(DynamicImageButton));
        #endregion
        #region Access Property
        public ImageSource Source
        {
            get { return (ImageSource)this.GetValue(SourceProperty); }
            set { this.SetValue(SourceProperty, value); }
        }
        public ImageSource MouseOverSource
        {
            get { return (ImageSource)this.GetValue(MouseOverSourceProperty); }
            set { this.SetValue(MouseOverSourceProperty, value); }
        }
        #endregion
        #endregion
        #region Constructor
        public DynamicImageButton()
        {
            InitializeComponent();
        }
        #endregion

        #region Event
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
       "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DynamicImageButton));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }


        /// <summary>
        /// Click is raised first with the sender as source, then the command runs, so Click
        /// handlers always finish before the command executes. A RoutedCommand gets CommandTarget,
        /// where a null target makes WPF route from the element with keyboard focus; any other
        /// ICommand receives only CommandParameter.
        /// </summary>
        private void _MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(ClickEvent, sender));
            if (Command != null)
            {
                RoutedCommand rcommand= Command as RoutedCommand;
                if (rcommand != null)
                    rcommand.Execute(CommandParameter, CommandTarget);
                else
                    Command.Execute(CommandParameter);
            }
        }
        #endregion
        #region ICommandSource

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public object CommandParameter
        {
            get { return (object)GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command",
            typeof(ICommand),
            typeof(DynamicImageButton), new PropertyMetadata((ICommand)null, new PropertyChangedCallback(CommandChanged)));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter",
            typeof(object),
            typeof(DynamicImageButton));

        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget",
            typeof(IInputElement),
            typeof(DynamicImageButton));

        /// <summary>
        /// The property system calls this with the old and new Command on each real change; setting
        /// the same command again does not reach it.
        /// </summary>
        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DynamicImageButton).HookUpCommand((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        private void HookUpCommand(ICommand oldCommand, ICommand newCommand)
        {
            // The old subscription is removed first so a replaced command stops toggling this
            // control's IsEnabled; with no previous command only the add step runs, and a null new
            // command leaves nothing subscribed.
            if (oldCommand != null)
            {
                RemoveCommand(oldCommand, newCommand);
            }
            AddCommand(oldCommand, newCommand);
        }
        private void RemoveCommand(ICommand oldCommand, ICommand newCommand)
        {
            // A new delegate for the same method on the same instance compares equal to the one
            // added in AddCommand, so this -= removes that subscription.
            EventHandler canExecuteChangedHandler = new EventHandler(this.CanExecuteChanged);
            oldCommand.CanExecuteChanged -= canExecuteChangedHandler;
        }
        private void AddCommand(ICommand oldCommand, ICommand newCommand)
        {
            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += new EventHandler(this.CanExecuteChanged);
            }
        }
        /// <summary>
        /// Mirrors the click handler's branching: a RoutedCommand is asked with CommandTarget,
        /// other commands with CommandParameter only, and IsEnabled is set to the answer. With a
        /// null Command nothing changes, so IsEnabled keeps its last value.
        /// </summary>
        private void CanExecuteChanged(object sender, System.EventArgs e)
        {
            // If command was provided then change IsEnabled propery.
            // IsEnabled property has no problem when it is explicitly specified.
            if (this.Command != null)
            {
                RoutedCommand command = this.Command as RoutedCommand;

                // If this command is a RoutedCommand.
                if (command != null)
                {
                    if (command.CanExecute(CommandParameter, CommandTarget))
                    {
                        IsEnabled = true;
                    }
                    else
                    {
                        IsEnabled = false;
                    }
                }
                // ELSE the command is not a RoutedCommand.
                else
                {
                    if (Command.CanExecute(CommandParameter))
                    {
                        IsEnabled = true;
                    }
                    else
                    {
                        IsEnabled = false;
                    }
                }
            }
        }


        #endregion
    }

}
