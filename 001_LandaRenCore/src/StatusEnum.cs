namespace LandaRen.Core
{
	/// <summary>
	/// Adding a prefix to the enumerated type is necessary so there is only 
	/// one 'fail' constant for all message types.
	/// </summary>
	public enum StatusEnum 
	{
		/// <summary>
		/// Each prefix owns a block of hundreds, so the first digit of a stored value tells which
		/// message type it belongs to.
		/// </summary>
		None		= 0,
		AcNew		= 101,
		AcResNew	= 102,
		AcAborted	= 103,
		AcReady		= 104,
		AcVm		= 105,
		AcVmtn		= 106,
		AcNoCall	= 107,
		McNew		= 201,
		McFinish	= 202,
		McAborted	= 203,
		McConnected	= 204,
		McRecording	= 205,
		FcNoDtmf	= 301,
		FcArchive	= 302,
		FcReference	= 303,
		FcFailed	= 304,
		FcDone		= 305,
		FcPcf01		= 306,
		FcPcf02		= 307,
		FcNew		= 308,
		FcResend	= 309,
		FcReady		= 310,
		FcDoneIncomplete	= 311,
		FcConvertedIncomplete	= 312,
		FcRecvConvertedIncomplete	= 313,
		FcRecvConvertedWErr			= 314,
		FcConvertedWErr				= 315,
		FcSending			= 316,
		FcAborted			= 317,
		FcDead				= 318,
		FcBuild				= 319,
		/// <summary>
		/// New states for a type go inside its own block of hundreds.
		/// </summary>
		ScNew		= 401,
		ScAborted	= 402,
		ScReady		= 403
	}
}
