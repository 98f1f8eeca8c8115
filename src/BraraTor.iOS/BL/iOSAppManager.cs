using System.Collections.Generic;
using BraraTor.BL;

namespace BraraTor.iOS.BL
{
	/// <summary>
	/// Keeps preserved state in memory, keyed by the target object through its Equals and
	/// GetHashCode. Entries are never removed here, so restoring the same target twice yields the
	/// same data.
	/// </summary>
	public class iOSAppManager : IAppManager
	{

		private static iOSAppManager instance = null;
		private readonly Dictionary<object, Dictionary<string, object>> preservedStates = new Dictionary<object, Dictionary<string, object>>();

		private iOSAppManager()
		{
			

		}

		public static iOSAppManager GetInstance()
		{

			if (instance == null)
				instance = new iOSAppManager();

			return instance;
		}




		/// <summary>
		/// Inicia un proceso de grabado del estado de la aplicación. Dicha información puede ser desde consultas o datos
		/// que estén siendo manipulados en las vistas. A través de esta función se facilita guardar los datos de tal forma
		/// que cuando un dispositivo haga una solicitud de memoria esos datos se conserven de alguna manera.
		/// </summary>
		/// <param name="appStateTarget"></param>
		/// <param name="stateData"></param>
		public void PreserveState(object appStateTarget, Dictionary<string, object> stateData)
		{
			// Copies the dictionary so later edits by the caller leave the snapshot unchanged; the
			// values themselves are shared. A second call for the same target replaces the earlier
			// snapshot.
			preservedStates[appStateTarget] = new Dictionary<string, object>(stateData);
		}



		/// <summary>
		/// Restaura/recupera el estado de la aplicación intentando volver a su estado tan cercano como sea posible al
		/// momento de la interrupción.
		/// </summary>
		/// <param name="appStateSource"></param>
		/// <param name="stateData"></param>
		public void RestoreState(object appStateSource, Dictionary<string, object> stateData)
		{
			// Merges into the caller's dictionary: preserved keys overwrite and other keys stay.
			// An unknown target leaves stateData untouched.
			if (preservedStates.TryGetValue(appStateSource, out var preserved))
				foreach (var entry in preserved) stateData[entry.Key] = entry.Value;
		}

	}
}
