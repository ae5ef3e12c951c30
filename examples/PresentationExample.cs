using System;
using System.IO;
using System.Windows.Forms;
using Valvavel.Core.Common.XmlMapper;
using Valvavel.Core.Presentation.Lux;
using Valvavel.Core.Presentation.UniversalDataBinding;

/// <summary>
/// Presentation example: loads a Lux screen (presentation/main.lux, or the file given as second argument)
/// into a form, binds it to a model, shows it, clicks OK and prints what the screen held.
/// </summary>
public static class PresentationExample
{
    public static int Run(string[] args)
    {
        // A second argument replaces the default screen file.
        string luxFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "presentation", "main.lux");

        ExampleForm form = new ExampleForm();
        LuxDeserializerWrapper.LoadFromFile(form, luxFile);

        DefaultModelBase model = new DefaultModelBase();
        model.BindingDictionary.Add(new DefaultBinding("Customer", new Customer { Name = "Ada Lovelace" }));
        // Connect stores a DataBindingComponent only if the screen creates one, so the property
        // can stay null.
        if (form.DataBindingComponent != null)
            form.DataBindingComponent.ModelProvider = new ModelProvider { Model = model };

        form.Show();
        // Lets pending window messages, such as Load, run before the controls are read.
        Application.DoEvents();
        Console.WriteLine("Loaded '{0}' from {1}", form.Text, luxFile);
        foreach (Control control in form.Controls)
            Console.WriteLine("  {0,-10} {1,-8} '{2}'", control.Name, control.GetType().Name, control.Text);
        // AcceptButton may be unset or not a Button; then no click happens.
        Button ok = form.AcceptButton as Button;
        if (ok != null)
        {
            Console.WriteLine("  {0} style: BackColor={1} Width={2}", ok.Name, ok.BackColor.Name, ok.Width);
            ok.PerformClick();
        }
        // Close on a form shown with Show disposes it, so true means the OK handler closed the
        // form.
        Console.WriteLine("Closed by OK: {0}", form.IsDisposed);
        return 0;
    }

    /// <summary>The screen's root object: it receives the named members and handles the events.</summary>
    private class ExampleForm : Form, IComponentConnector, IViewBase
    {
        public DataBindingComponent DataBindingComponent { get; private set; }

        /// <summary>
        /// Keeps only the data binding component; other named objects are ignored.
        /// </summary>
        public void Connect(string objectName, object createdComponent)
        {
            if (createdComponent is DataBindingComponent)
                DataBindingComponent = (DataBindingComponent)createdComponent;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            Console.WriteLine("Load event: '{0}'", Text);
        }

        private void OnOk(object sender, EventArgs e)
        {
            Close();
        }
    }

    private class Customer
    {
        public string Name { get; set; }
    }

    private class ModelProvider : IModelProvider
    {
        public event EventHandler<ModelChangedEventArgs> ModelChanged;
        public IModel Model { get; set; }
        public void ExecuteModelChanged(IModel previousModel)
        {
            if (ModelChanged != null)
                ModelChanged(this, new ModelChangedEventArgs(previousModel));
        }
    }
}
