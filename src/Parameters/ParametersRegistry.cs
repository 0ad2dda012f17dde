/*
 * Keeps IParameterProvider instances in the order they are added, with no checks for duplicates or
 * nulls.
 */
using System;
using System.Collections.Generic;
using PwdiProject;

namespace PwdiProjectPresentation.Parameters
{
    public class ParametersRegistry
    {
        private  readonly List<IParameterProvider> _providers = new List<IParameterProvider>();
        public void AddProvider(IParameterProvider p) { _providers.Add(p); }
        public IEnumerable<IParameterProvider> Providers { get { return _providers; } }
    }
}
