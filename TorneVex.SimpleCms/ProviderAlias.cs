/*
 * Immutable pair of an assembly name and a type name, both set in the constructor and exposed only
 * through read-only properties.
 */
namespace TorneVex.SimpleCms
{
	public class ProviderAlias
	{
		private string _assemblyName;
		private string _typeName;

        public ProviderAlias(string assemblyName, string typeName)
		{
			_assemblyName = assemblyName;
			_typeName = typeName;
		}

		public string AssemblyName
		{
			get
			{
				return(_assemblyName);
			}
		}
	
		public string TypeName
		{
			get
			{
				return (_typeName);
			}
		}
	}
}
