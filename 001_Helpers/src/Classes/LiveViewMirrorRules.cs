namespace Helpers.Classes
{
	/// <summary>
	/// Where can the application mirror the liveview feed? Sometimes it should happen on the CPU of the booth app (self-hosted). And other times it
	/// should happen in the UI layer on the GPU. This static class contains the business rules to ensure consistent usage that matches the end user's
	/// expectation.
	/// </summary>
	public static class LiveViewMirrorRules
	{
		/// <summary>
		/// Determines whether the CPU should mirror or not (do it on the app side instead of UI side)
		/// </summary>
		/// <param name="liveviewMirror">if set to <c>true</c> [liveview mirror].</param>
		/// <param name="greenscreenEnable">if set to <c>true</c> [greenscreen enable].</param>
		/// <param name="aiBackgroundRemovalEnable">if set to <c>true</c> [ai background removal enable].</param>
		/// <param name="liveViewGreenscreenEnable">if set to <c>true</c> [live view greenscreen enable].</param>
		/// <param name="aiBackgroundRemovalInLiveViewEnable">if set to <c>true</c> [ai background removal in live view enable].</param>
		/// <returns><c>true</c> if should CPU mirror live view the specified liveview mirror; otherwise, <c>false</c>.</returns>
		public static bool ShouldCpuMirrorLiveView(
			bool liveviewMirror,
			bool greenscreenEnable,
			bool aiBackgroundRemovalEnable,
			bool liveViewGreenscreenEnable,
			bool aiBackgroundRemovalInLiveViewEnable
		)
		{
			// Logic
			// No = Do NOT mirror.
			// Yes = mirror on the CPU, unless greenscreen or ai background removal is applied live to the liveview;
			// in that case the UI mirrors instead.
			// If greenscreen is on but not live, the CPU mirrors.
			// If ai background removal is on but not live, the CPU mirrors.

			if (!liveviewMirror)
			{
				// Mirroring is switched off, so neither the CPU nor the UI mirrors.
				return false;
			}

			// This condition is true when greenscreen is enabled with live greenscreen on, or when
			// AI background removal is enabled and applied live. When it is true, the CPU does not
			// mirror. Example: greenscreen on, live greenscreen on, AI
			// off gives false, and the UI mirrors instead. Greenscreen on with live greenscreen
			// off and AI off skips this branch and gives true.
			if ((greenscreenEnable && liveViewGreenscreenEnable) || (aiBackgroundRemovalEnable && aiBackgroundRemovalInLiveViewEnable))
			{
				return false;
			}

			// Nothing is composited live, so the raw feed is mirrored on the CPU.
			return true;
		}

		/// <summary>
		/// Determines whether we should GPU (user interface) mirror or not on the capture screen (do it on the UI side instead of the app side).
		/// </summary>
		/// <param name="liveviewMirror">if set to <c>true</c> [liveview mirror].</param>
		/// <param name="greenscreenEnable">if set to <c>true</c> [greenscreen enable].</param>
		/// <param name="aiBackgroundRemovalEnable">if set to <c>true</c> [ai background removal enable].</param>
		/// <param name="isPhotoPreviewBeingDisplayed">if set to <c>true</c> [is photo preview being displayed].</param>
		/// <returns><c>true</c> if should capture screen GPU mirror live view the specified liveview mirror; otherwise, <c>false</c>.</returns>
		public static bool ShouldGpuMirrorCaptureLiveView(
			bool liveviewMirror,
			bool greenscreenEnable,
			bool aiBackgroundRemovalEnable,
			bool isPhotoPreviewBeingDisplayed)
		{
			// Logic
			// No = Do NOT mirror = Either no mirroring. or should be "Yes" then.
			// (1) or because greenscreen or ai background removal was on and no photo preview is displayed = Mirror here in the UI

			return liveviewMirror
				&& ((greenscreenEnable || aiBackgroundRemovalEnable)
				&& isPhotoPreviewBeingDisplayed == false);
		}

		/// <summary>
		/// Determines whether we should GPU mirror [the media container that contains the live view] on the start screen (liveview on the start screen) or not (do it on the UI side instead of the app side).
		/// </summary>
		/// <param name="liveviewMirror">if set to <c>true</c> [liveview mirror].</param>
		/// <param name="isLiveViewOnStartScreenEnabled">if set to <c>true</c> [liveview start screen].</param>
		/// <param name="greenscreenEnable">if set to <c>true</c> [greenscreen enable].</param>
		/// <param name="aiBackgroundRemovalEnable">if set to <c>true</c> [ai background removal enable].</param>
		/// <param name="liveViewGreenscreenEnable">if set to <c>true</c> [live view greenscreen enable].</param>
		/// <param name="aiBackgroundRemovalInLiveViewEnable">if set to <c>true</c> [ai background removal in live view enable].</param>
		/// <returns><c>true</c> if should capture screen GPU mirror live view the specified liveview mirror; otherwise, <c>false</c>.</returns>
		public static bool ShouldGpuMirrorStartScreenLiveView(
			bool liveviewMirror,
			bool isLiveViewOnStartScreenEnabled,
			bool greenscreenEnable,
			bool aiBackgroundRemovalEnable,
			bool liveViewGreenscreenEnable,
			bool aiBackgroundRemovalInLiveViewEnable)
		{
			// Logic
			// No = Do NOT mirror = Either no mirroring
			// or should be "Yes" then.
			// (1) or because greenscreen was on, and live option was also on = Mirror here in the UI (so we don't have to mirror the greenscreen as well)

			return liveviewMirror
				&& isLiveViewOnStartScreenEnabled
				&& ((greenscreenEnable && liveViewGreenscreenEnable)
					|| (aiBackgroundRemovalEnable && aiBackgroundRemovalInLiveViewEnable));
		}
	}
}
