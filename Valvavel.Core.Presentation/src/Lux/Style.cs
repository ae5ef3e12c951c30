using System;
using System.Collections.Generic;

namespace Valvavel.Core.Presentation.Lux
{
    /// <summary>
    /// Represents a styles with templates. A style can be applied to a target
    /// object like a Windows Form, see <see cref="Apply(Object)">Apply(Object)</see>. If the given
    /// target is not handled by a template of this style, that template will not be applied.
    /// </summary>
    public class Style : IStyle
    {
        #region Instance Data
        /// <summary>
        /// Templates are applied in list order. When several templates match, a later one can
        /// overwrite properties an earlier one set.
        /// </summary>
        private List<Template> _templates = new List<Template>();
        private string _name;
        private bool _copy;
        #endregion

        #region Dynamic Style Interface
        /// <summary>
        /// Returns all templates this styles has.
        /// </summary>
        public IList<Template> Templates
        {
            get { return _templates; }
        }
        /// <summary>
        /// Gets or sets the name of this style
        /// </summary>
        public string Name 
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// A style can be defined to be copied whenever it is requested. This results in styles, which can be changed by
        /// the outside world without modifying the template itself. In the default case this property will return <c>false</c>.
        /// </summary>
        public bool Copy 
        {
            get { return _copy;}
            set { _copy = value;}
        }

        /// <summary>
        /// Returns, whether this style can be applied to the <paramref name="target"/>.
        /// </summary>
        public virtual bool CanApply(
            object target)
        {
            // The style is applicable if at least one of its templates accepts the target. An
            // empty style never applies.
            foreach (Template template in Templates)
                if (template.CanApply(target))
                    return true;

            return false;
        }
        /// <summary>
        /// Applies all templates to the <paramref name="target"/>.
        /// </summary>
        public virtual void Apply(
            object target)
        {
            // Templates that do not match the target are skipped silently, so a partial match
            // applies only the matching templates.
            foreach (Template template in Templates)
                if (template.CanApply(target))
                    template.Apply(target);
        }
        #endregion
    }
}
