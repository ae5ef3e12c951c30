/*
 * Holds components by property name, reports whether a name is present, and exposes a settable
 * parent form.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    public interface IPropertyExtendersContainer
	{
		Form ParentForm { get; set; }
		Boolean Contains(string propertyName);
		Component GetComponent(string propertyName);
	}
}
