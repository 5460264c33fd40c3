/*
 * Builds a new class at run time from a list of DataSet entries and fills its properties through
 * reflection. CreateObject defines a fresh dynamic assembly and module, then a public class with a
 * public parameterless constructor. It adds one field-backed read/write property for each entry,
 * using the entry's Name and Type. CreateObjectWithPropertyValue takes the type of that object,
 * makes a second instance and writes each entry's Value into the matching property. SetProperty
 * and SetPropertyValueByName later change values on any object, matching names exactly or ignoring
 * case.
 */
using PelvoNia.EntityFramework.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace PelvoNia.EntityFramework
{
    public class ClassBuilder : IClassBuilder
    {
        /// <summary>
        /// Its FullName is reused as the generated class name, so every type this builder makes has
        /// the same name, each in its own dynamic assembly.
        /// </summary>
        private readonly AssemblyName assemblyName;

        public ClassBuilder(string ClassName)
        {
            this.assemblyName = new AssemblyName(ClassName);
        }

        public object CreateObjectWithPropertyValue(List<DataSet> dataSets)
        {
            // The instance from CreateObject is used only to get the generated type; a second
            // instance is created below to receive the values.
            var objectFromDataSet = CreateObject(dataSets);
            Type myType = objectFromDataSet.GetType();
            // make an instance of the class
            var activator = Activator.CreateInstance(myType);
            //set instance property value
            foreach (var ds in dataSets)
            {
                // SetProperty binding calls the generated setter, so each Value must fit the Type
                // declared for the same entry or the reflection call throws.
                myType.InvokeMember(ds.Name, BindingFlags.SetProperty, null, activator, new object[] { ds.Value });
            }
            return activator;
        }
        public void SetProperty(object objectClass, DataSet dataSet)
        {
            Type objectType = objectClass.GetType();
            PropertyInfo[] properties = objectType.GetProperties();
            foreach (PropertyInfo property in properties)
            {
                // Names are compared case-sensitively; a name with no matching public property
                // leaves the object unchanged.
                if (property.Name.Equals(dataSet.Name))
                {
                    property.SetValue(objectClass, dataSet.Value);
                }
            }
        }
        public void SetPropertyValueByName(object objectClass, string PropertyName, object PropertyValue)
        {
            Type objectType = objectClass.GetType();
            PropertyInfo[] properties = objectType.GetProperties();
            foreach (PropertyInfo property in properties)
            {
                // Because case is ignored, every public property whose name matches is set, so
                // properties named Age and AGE would both receive the value.
                if (property.Name.Equals(PropertyName, StringComparison.OrdinalIgnoreCase))
                {
                    property.SetValue(objectClass, PropertyValue);
                }
            }
        }
        public object CreateObject(List<DataSet> dataSets)
        {
            // Each call defines a new dynamic assembly, so two calls with the same entries give
            // two distinct Type objects whose instances are not interchangeable.
            TypeBuilder typeBuilder = this.CreateClass();
            this.CreateConstructor(typeBuilder);
            foreach (var subSet in dataSets)
            {
                this.CreateProperty(typeBuilder, subSet.Name, subSet.Type, subSet.Value);
            }
            // CreateType completes the type; no members can be added to it after this point.
            Type type = typeBuilder.CreateType();
            return Activator.CreateInstance(type);
        }
        private TypeBuilder CreateClass()
        {
            // Run access keeps the assembly in memory only; it cannot be saved to disk.
            AssemblyBuilder assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(this.assemblyName, AssemblyBuilderAccess.Run);
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule("MainModule");
            // A null parent makes the class derive from System.Object.
            TypeBuilder typeBuilder = moduleBuilder.DefineType(this.assemblyName.FullName, TypeAttributes.Public | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit, null); return typeBuilder;
        }
        private void CreateConstructor(TypeBuilder typeBuilder)
        {
            // FamANDAssem (2) combined with Family (4) gives 6, the value of
            // MethodAttributes.Public, so the constructor is public; SpecialName and RTSpecialName
            // mark it as a constructor, which Activator.CreateInstance needs in parameterless
            // form.
            typeBuilder.DefineDefaultConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName);
        }
        private void CreateProperty(TypeBuilder typeBuilder, string propertyName, Type propertyType, object value)
        {
            // Define field
            var fieldBuilder = typeBuilder.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);

            // Define property
            var propertyBuilder = typeBuilder.DefineProperty(propertyName, PropertyAttributes.HasDefault, propertyType, null);

            // Define "get" accessor method
            var currGetPropMthdBldr = typeBuilder.DefineMethod(propertyName,
                                                               MethodAttributes.Public |
                                                                 MethodAttributes.SpecialName |
                                                                 MethodAttributes.HideBySig,
                                                               propertyType,
                                                               Type.EmptyTypes);
            var currGetIL = currGetPropMthdBldr.GetILGenerator();
            // The getter loads this, reads the backing field and returns it.
            currGetIL.Emit(OpCodes.Ldarg_0);
            currGetIL.Emit(OpCodes.Ldfld, fieldBuilder);
            currGetIL.Emit(OpCodes.Ret);

            // Define "set" accessor method
            var currSetPropMthdBldr = typeBuilder.DefineMethod(propertyName,
                                                               MethodAttributes.Public |
                                                                 MethodAttributes.SpecialName |
                                                                 MethodAttributes.HideBySig,
                                                               null,
                                                               new Type[] { propertyType });
            var currSetIL = currSetPropMthdBldr.GetILGenerator();
            var modifyProperty = currSetIL.DefineLabel();
            var exitSet = currSetIL.DefineLabel();

            // No branch jumps to these labels, so the setter runs straight through: it loads this,
            // loads the incoming value, stores it in the field and returns.
            currSetIL.MarkLabel(modifyProperty);
            currSetIL.Emit(OpCodes.Ldarg_0);
            currSetIL.Emit(OpCodes.Ldarg_1);
            currSetIL.Emit(OpCodes.Stfld, fieldBuilder);

            currSetIL.Emit(OpCodes.Nop);
            currSetIL.MarkLabel(exitSet);
            currSetIL.Emit(OpCodes.Ret);

            // Attaching both accessors makes the property readable and writable through
            // reflection, as the setters above require.
            propertyBuilder.SetGetMethod(currGetPropMthdBldr);
            propertyBuilder.SetSetMethod(currSetPropMthdBldr);
        }
    }
}
