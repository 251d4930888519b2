/*
 * Data origin: FIX message or Protobuf, with Unknown as the default.
 */
namespace CALRIRIX.Business
{
	public enum Source
	{
		Unknown,
		FixMessage,
		Protobuf
	}

}
