// Stand-in for Mono.Android's Android.Runtime: handle ownership and the attributes the app's classes carry.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2
	}
}
