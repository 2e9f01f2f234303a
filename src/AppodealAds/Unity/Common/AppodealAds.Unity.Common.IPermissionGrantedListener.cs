/*
 * Callback contract that receives integer results for storage and coarse location permission
 * requests.
 */
using AppodealAds.Unity.Common;

namespace AppodealAds.Unity.Common {
	public interface IPermissionGrantedListener {
		void writeExternalStorageResponse(int result);

		void accessCoarseLocationResponse(int result);

	}
}
