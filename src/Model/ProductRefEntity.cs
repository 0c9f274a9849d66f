/*
 * One product found on a machine. Code and LicensePath come from its licences, InstallPath and
 * Version from its executable, and TokenPath from the user data scan.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LicenceTool.Engine.Model
{
	public class ProductRefEntity : LicenseItemEntity
	{
		public string Code
		{
			get { return _code; }
			set { _code = value; }
		}
		private string _code;
		public string InstallPath
		{
			get { return _installPath; }
			set { _installPath = value; }
		}
		private string _installPath;
		public string LicensePath
		{
			get { return _licensePath; }
			set { _licensePath = value; }
		}
		private string _licensePath;
		public string TokenPath
		{
			get { return _tokenPath; }
			set { _tokenPath = value; }
		}
		private string _tokenPath;
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}
		private string _version;
		/// <summary>
		/// Licenses and Tokens are created empty in the constructor, and only their contents change
		/// afterwards.
		/// </summary>
		public IList<LicenseRefEntity> Licenses
		{
			get { return _licenses; }
		}
		private readonly IList<LicenseRefEntity> _licenses;
		public IList<TokenRefEntity> Tokens
		{
			get { return _tokens; }
		}
		private readonly IList<TokenRefEntity> _tokens;

		public ProductRefEntity()
		{
			_licenses = new List<LicenseRefEntity>();
			_tokens = new List<TokenRefEntity>();
		}
	}
}
