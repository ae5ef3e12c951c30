/*
 * Checks the runtime helpers. Proxies route every interface call to a single delegate,
 * GenericFactory builds generic and plain types from names or text, and a floating form frames a
 * control on screen, follows its size and lets go of it when the control is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Valvavel.Core.Common.Diagnostics;
using Valvavel.Core.Common.Dynamics;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// The proxy test implements this interface; the Name getter reaches the delegate as the method
    /// get_Name.
    /// </summary>
    public interface ICalculator
    {
        int Add(int a, int b);
        string Name { get; }
    }

    /// <summary>
    /// A generic type with a one-argument constructor, which the factory test builds from its name.
    /// </summary>
    public class Box<T>
    {
        public T Value;
        public Box() { }
        public Box(T value) { Value = value; }
    }

    public class DynamicsTests
    {
        [Fact]
        public void DynamicProxyHandsEveryCallToTheDelegate()
        {
            var calls = new List<string>();
            var calc = new DynamicProxyFactory().Create<ICalculator>((method, args) =>
            {
                calls.Add(method.Name);
                // Add returns the sum of its two boxed ints; every other call, here only the Name
                // getter, returns "proxy".
                return method.Name == "Add" ? (object)((int)args[0] + (int)args[1]) : "proxy";
            });

            Assert.Equal(7, calc.Add(3, 4));
            Assert.Equal("proxy", calc.Name);
            Assert.Equal(new[] { "Add", "get_Name" }, calls);
            // The generated type is expected to be reused for the same interface, so a proxy made
            // through DynamicProxy has the same runtime type.
            Assert.Same(calc.GetType(), DynamicProxy.Create<ICalculator>((m, a) => 0).GetType());
        }

        [Fact]
        public void DynamicProxyOfAClassHandsItsInterfaceCallsToTheDelegate()
        {
            // Greeter is a class; the proxy implements its interface IGreeter and hands Greet to
            // the delegate, so Greeter's own text is never produced.
            IGreeter greeter = new DynamicProxyFactory().Create<Greeter>((method, args) => method.Name + " " + args[0]);
            Assert.Equal("Greet Ann", greeter.Greet("Ann"));
        }

        [Fact]
        public void GenericFactoryCreatesTypesNamedWithTheirAssembly()
        {
            string assembly = typeof(Box<>).Assembly.FullName;
            // The open generic's full name, then ", ", then the assembly's full name makes an
            // assembly-qualified name. { 5 } is the constructor argument list and { typeof(int) }
            // the type argument, which gives Box<int> with Value 5.
            var box = (Box<int>)GenericFactory.Create(typeof(Box<>).FullName + ", " + assembly, new object[] { 5 }, new[] { typeof(int) });
            Assert.Equal(5, box.Value);
            Assert.IsType<Greeter>(GenericFactory.Create(assembly, "Core.Tests.Greeter"));
            Assert.Throws<ArgumentNullException>(() => GenericFactory.Create(assembly, typeof(Box<>).FullName, null));
            // The test expects this short assembly form to be refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => GenericFactory.Create("Core.Tests.Greeter, Core.Tests"));
            // CreateInstance turns the text into the given type, so "1.5" becomes the double 1.5.
            Assert.Equal(1.5, GenericFactory.CreateInstance(typeof(double), "1.5"));
        }

        [Fact]
        public void FloatingResizerFormFramesItsTargetAndFollowsIt()
        {
            using (var host = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(50, 50), Size = new Size(400, 300) })
            using (var resizer = new FloatingResizerForm())
            {
                var target = new Button { Location = new Point(20, 30), Size = new Size(100, 40) };
                host.Controls.Add(target);
                host.Show();
                // DoEvents handles the pending window messages, so the host is shown and placed
                // before the resizer measures the target.
                Application.DoEvents();

                resizer.SuroundedControl = target;
                Application.DoEvents();
                Assert.True(resizer.Visible);
                Rectangle screen = host.RectangleToScreen(target.Bounds);
                Assert.True(resizer.Bounds.Contains(screen));
                // border is the width the resizer adds around the target. It must stay the same
                // after the resize, which is why 150 + border is expected.
                int border = resizer.Width - target.Width;
                Assert.True(border > 0);

                target.Size = new Size(150, 60);
                Application.DoEvents();
                Assert.Equal(150 + border, resizer.Width);

                // Disposing the target must clear SuroundedControl and hide the resizer, with no
                // further DoEvents.
                target.Dispose();
                Assert.Null(resizer.SuroundedControl);
                Assert.False(resizer.Visible);
            }
        }
    }
}
