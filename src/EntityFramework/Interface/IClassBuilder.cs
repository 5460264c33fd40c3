/*
 * A contract for building an object whose property values come from a list of DataSet entries.
 */
using System.Collections.Generic;

namespace PelvoNia.EntityFramework.Interface
{
    public interface IClassBuilder
    {
        public object CreateObjectWithPropertyValue(List<DataSet> dataSets);
    }
}
