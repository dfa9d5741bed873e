namespace Umbrella.UniPlug {
	using Prime31;

	using UnityEngine;



	public static class UniPlug {
		public static class Manager {
			static bool initialized;

			/// <summary>
			/// Once a run: the persistent object that receives the native plugins' answers.
			/// </summary>
			public static void Init() {
				if (initialized) {
					return;
				}

				initialized = true;
				GameObject receiver = new GameObject("EtceteraAndroidManager");
				receiver.AddComponent<EtceteraAndroidManager>();
				Object.DontDestroyOnLoad(receiver);
			}
		}
	}
}
