// Stand-in for the configurator's object model (Configurer.CommonObjects.DataValidators): a
// validator that knows which kind of value it checks, so a refused value can be told apart as
// being of the wrong kind or out of range.
using System;

namespace Configurer.CommonObjects.DataValidators
{
    internal interface ITypedValidator
    {
        Type ValueType { get; }
    }
}
