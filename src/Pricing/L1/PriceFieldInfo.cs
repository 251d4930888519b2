/*
 * Pairs one FidTag with an optional string value and a mutable reference count.
 */
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.L1
{
	internal sealed class PriceFieldInfo
	{
		private readonly FidTag _field;
		private string _value;
		private int _referenceCount;

		public PriceFieldInfo(FidTag field)
		{
			_field = field;
			_value = null;
			// Each new instance counts as one reference; callers change the count through
			// ReferenceCount, which has no bounds check.
			_referenceCount = 1;
		}

		public PriceFieldInfo(FidTag field, string value) : this(field)
		{
			_value = value;
		}

		public int ReferenceCount
		{
			get => _referenceCount;
			set => _referenceCount = value;
		}

		public FidTag Field => _field;

		public string Value
		{
			get => _value;
			set => _value = value;
		}
	}
}
