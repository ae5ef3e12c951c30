using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Valvavel.Core.Presentation.UniversalDataBinding;
using Xunit;

namespace Presentation.Tests
{
    public class Customer
    {
        public string Name { get; set; }
        public int Border { get; set; }
        public string Hint { get; set; }
    }

    /// <summary>An action that reports a change of its availability, as the runtime expects.</summary>
    public class CountingAction : IUIAction
    {
        private bool _isAvailable = true;
        public int Runs;
        public CountingAction(string name) { Name = name; }
        public string Name { get; private set; }
        public bool IsAvailable
        {
            get { return _isAvailable; }
            // Changed is raised on every set, even when the value does not change. The runtime
            // uses it to update the bound control's Enabled state.
            set { _isAvailable = value; if (Changed != null) Changed(this, new ActionChangedEventArgs(this, false)); }
        }
        public void Execute() { Runs++; }
        public event EventHandler<ActionChangedEventArgs> Changed;
    }

    public class CountingNotification : DefaultNotification
    {
        public int Runs;
        public CountingNotification(string name) : base(name, true) { }
        public override void Execute() { Runs++; }
    }

    public class Notifications : Dictionary<string, INotification>, INotificationDictionary
    {
        public event EventHandler<NotificationChangedEventArgs> Changed;
    }

    /// <summary>An extender with one provided property, set from a model path.</summary>
    [ProvideProperty("Hint", typeof(Control))]
    public class HintProvider : Component, IExtenderProvider
    {
        public readonly Dictionary<Control, string> Hints = new Dictionary<Control, string>();
        public bool CanExtend(object extendee) { return extendee is Control; }
        /// <summary>
        /// TryGetValue leaves h null, so a control that was never given a hint returns null.
        /// </summary>
        public string GetHint(Control control) { string h; Hints.TryGetValue(control, out h); return h; }
        public void SetHint(Control control, string hint) { Hints[control] = hint; }
    }

    public class ModelProvider : IModelProvider
    {
        public event EventHandler<ModelChangedEventArgs> ModelChanged;
        public IModel Model { get; set; }
        /// <summary>
        /// The event is raised without a null check, so a subscriber must exist first. Here
        /// DataBindingComponent provides one once it is assigned as ModelProvider.
        /// </summary>
        public void ExecuteModelChanged(IModel previousModel) { ModelChanged(this, new ModelChangedEventArgs(previousModel)); }
    }

    public class DataBindingTests
    {
        [Fact]
        public void PerformWinFormDataBinding_BindsPropertiesSubPropertiesExtendersAndActions()
        {
            Form form = new Form();
            TextBox name = new TextBox();
            Button save = new Button();
            form.Controls.Add(name);
            form.Controls.Add(save);
            HintProvider hints = new HintProvider();
            DefaultModelBaseEx model = new DefaultModelBaseEx();
            Customer ann = new Customer { Name = "Ann", Border = 3, Hint = "Stores the customer" };
            model.BindingDictionary.Add(new DefaultBinding("Customer", ann));
            CountingAction saveAction = new CountingAction("Save");
            model.ActionDictionary.Add(saveAction);

            DefaultBindingImplementation runtime = new DefaultBindingImplementation(false, null, null);
            runtime.Model = model;
            runtime.ParentForm = form;
            // The extender is registered before the binding string that names its Hint property is
            // applied.
            runtime.RegisterPropertyExtender(hints);
            runtime.PerformWinFormDataBinding(name, "Text=Customer.Name");
            // The spec is a semicolon-separated list of target=source pairs. A dotted target
            // reaches a sub-property, and Click=Save binds the event to the action with that name.
            runtime.PerformWinFormDataBinding(save, "Hint=Customer.Hint;FlatAppearance.BorderSize=Customer.Border;Click=Save");
            form.Show();

            Assert.Equal("Ann", name.Text);                                  // property
            Assert.Equal(3, save.FlatAppearance.BorderSize);                 // sub-property
            Assert.Equal("Stores the customer", hints.GetHint(save));        // extender property
            name.Text = "Bea";
            // This pushes the edited text to the model now, instead of waiting for the binding's
            // own update trigger.
            name.DataBindings["Text"].WriteValue();
            Assert.Equal("Bea", ann.Name);                                   // and back to the model

            save.PerformClick();
            Assert.Equal(1, saveAction.Runs);                                // event runs the action
            saveAction.IsAvailable = false;
            Assert.False(save.Enabled);                                      // enabled state follows the action
            // An unavailable action is not run, so Runs stays at 1.
            runtime.ActionExecute(save, new ActionEventArgs("Save"));
            Assert.Equal(1, saveAction.Runs);
            saveAction.IsAvailable = true;
            Assert.True(save.Enabled);

            // Replacing the entry under the same key rebinds the controls to the new object.
            model.BindingDictionary["Customer"] = new DefaultBinding("Customer", new Customer { Name = "Cy" });
            Assert.Equal("Cy", name.Text);                                   // a replaced binding re-binds

            CountingNotification refresh = new CountingNotification("Refresh");
            // The notification dictionary is assigned after binding; model.Execute finds the
            // notification by name.
            runtime.NotificationDictionary = new Notifications { { "Refresh", refresh } };
            model.Execute("Refresh");
            Assert.Equal(1, refresh.Runs);                                   // the model's notification arrives
            form.Close();
        }

        [Fact]
        public void DataBindingComponent_BindsKeptSpecsWhenTheModelArrivesAndChanges()
        {
            Form form = new Form();
            TextBox name = new TextBox();
            form.Controls.Add(name);
            DataBindingComponent binding = new DataBindingComponent();
            // The spec is kept before any model exists. It is applied when ModelProvider is set,
            // and again on each ModelChanged.
            binding.SetLuxDataBinding(name, "Text=Customer.Name");
            form.Show();

            DefaultModelBase first = new DefaultModelBase();
            first.BindingDictionary.Add(new DefaultBinding("Customer", new Customer { Name = "Ann" }));
            ModelProvider provider = new ModelProvider { Model = first };
            binding.ModelProvider = provider;
            Assert.Equal("Ann", name.Text);

            DefaultModelBase second = new DefaultModelBase();
            second.BindingDictionary.Add(new DefaultBinding("Customer", new Customer { Name = "Bo" }));
            provider.Model = second;
            provider.ExecuteModelChanged(first);
            Assert.Equal("Bo", name.Text);
            form.Close();
        }

        [Fact]
        public void SubPropertyBinding_KeepsFollowingTheModelAfterAChangeFoundOnPaint()
        {
            Form form = new Form();
            Button save = new Button();
            form.Controls.Add(save);
            DefaultModelBase model = new DefaultModelBase();
            model.BindingDictionary.Add(new DefaultBinding("Customer", new Customer { Border = 3 }));
            DefaultBindingImplementation runtime = new DefaultBindingImplementation(false, null, null);
            runtime.Model = model;
            runtime.ParentForm = form;
            runtime.PerformWinFormDataBinding(save, "FlatAppearance.BorderSize=Customer.Border");
            form.Show();
            Assert.Equal(3, save.FlatAppearance.BorderSize);

            // A direct change to the control does not detach its sub-property binding. Replacing
            // the binding later still writes 7 to the control.
            save.FlatAppearance.BorderSize = 5;
            form.Refresh();                                                  // the form's Paint finds the change
            model.BindingDictionary["Customer"] = new DefaultBinding("Customer", new Customer { Border = 7 });
            Assert.Equal(7, save.FlatAppearance.BorderSize);
            form.Close();
        }

        [Fact]
        public void DisposedDataBindingComponent_LetsTheModelChangeAfterwards()
        {
            Form form = new Form();
            TextBox name = new TextBox();
            form.Controls.Add(name);
            DefaultModelBase model = new DefaultModelBase();
            model.BindingDictionary.Add(new DefaultBinding("Customer", new Customer { Name = "Ann" }));
            DataBindingComponent binding = new DataBindingComponent();
            binding.SetLuxDataBinding(name, "Text=Customer.Name");
            binding.ModelProvider = new ModelProvider { Model = model };
            Assert.Equal("Ann", name.Text);

            // After Dispose, changes to the model must not throw.
            binding.Dispose();                                               // the screen is closed, the model lives on
            model.ActionDictionary.Add(new CountingAction("Save"));
            model.BindingDictionary["Customer"] = new DefaultBinding("Customer", new Customer { Name = "Bo" });
            Assert.Equal(1, model.ActionDictionary.Count);
            form.Close();
        }

        [Fact]
        public void Runtime_WithoutModel_ThrowsTheModelMessage()
        {
            DefaultBindingImplementation runtime = new DefaultBindingImplementation(false, null, null);
            // Without a model, RunAction throws an ArgumentException with this exact message.
            ArgumentException e = Assert.Throws<ArgumentException>(() => runtime.RunAction("Save"));
            Assert.Equal("Model Should be Set!", e.Message);
        }
    }
}
