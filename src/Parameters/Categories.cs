using System.Collections.Generic;
using PwdiProject;

namespace PwdiProjectPresentation.Parameters
{
    /// <summary>
    /// Категория параметров (категория может содержать другие категории и параметры).
    /// </summary>
    public class CategoryBase : NamedObject
    {
        /// <summary>
        /// Все дочерние категории.
        /// </summary>
        public List<CategoryBase> Categories { get { return _categories; } }
        /// <summary>
        /// Все дочерние параметры.
        /// </summary>
        public List<ParameterBase> Parameters { get { return _parameters; } }
        /// <summary>
        /// These properties have no setter, so callers fill the lists in place. The lists are never
        /// null unless a subclass replaces them.
        /// </summary>
        protected List<CategoryBase> _categories = new List<CategoryBase>();
        protected List<ParameterBase> _parameters = new List<ParameterBase>();
    }
    public class ParameterBase : NamedObject
    {
        /// <summary>
        /// Expression wraps the name in this symbol. For example, Name "Width" gives "$Width$".
        /// </summary>
        public const char EncloseSymbol = '$';
        /// <summary>
        /// Выражение из значения параметра в виде строки (для подстановки в строки).
        /// </summary>
        public virtual string Expression { get { return EncloseSymbol + Name + EncloseSymbol; } }
    }
}
