/*
 * The scanned or saved record for one machine, keyed by MachineID. Products is created empty in
 * the constructor, and the list itself cannot be replaced, only filled.
 */
using System.Collections;
using System.Collections.Generic;

namespace LicenceTool.Engine.Model
{
	public class MachineRefEntity : LicenseItemEntity
	{
		public string MachineID
		{
			get { return _machineId; }
			set { _machineId = value; }
		}
		private string _machineId;
		public IList<ProductRefEntity> Products
		{
			get { return _products; }
		}
		private readonly IList<ProductRefEntity> _products;

		public MachineRefEntity()
		{
			_products = new List<ProductRefEntity>();
		}
	}
}
