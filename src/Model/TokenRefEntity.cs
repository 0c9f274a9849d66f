/*
 * A token file for a product: its ID and full path, with Name taken from the token's ToString.
 */
using System;

namespace LicenceTool.Engine.Model
{
	public class TokenRefEntity : LicenseItemEntity
	{
		public Guid TokenID
		{
			get { return _tokenId; }
			set { _tokenId = value; }
		}
		private Guid _tokenId;
		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}
		private string _path;
	}
}
