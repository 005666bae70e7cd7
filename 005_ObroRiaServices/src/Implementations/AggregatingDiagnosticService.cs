/*
 * Fans each diagnostic event out to a list of IDiagnosticService instances, in the order they were
 * added. Services can be added and removed after construction.
 */
using System.Collections.Generic;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Implementations {
	public class AggregatingDiagnosticService : IDiagnosticService {
		private List<IDiagnosticService> Services { get; }

		public AggregatingDiagnosticService() {
			Services = new List<IDiagnosticService>();
		}

		public AggregatingDiagnosticService(IEnumerable<IDiagnosticService> services) : this() {
			Services.AddRange(services);
		}

		/// <summary>
		/// A service that throws stops the remaining services from receiving the event.
		/// </summary>
		public void TrackEvent(string eventName, string body = null) {
			foreach (IDiagnosticService service in Services) {
				service.TrackEvent(eventName, body);
			}
		}

		public void TrackEventUnauthenticated(string eventName, string body = null) {
			foreach (IDiagnosticService service in Services) {
				service.TrackEventUnauthenticated(eventName, body);
			}
		}

		public void Add(IDiagnosticService service) {
			Services.Add(service);
		}

		/// <summary>
		/// Removes the first matching instance only, and returns false when none is found.
		/// </summary>
		public bool Remove(IDiagnosticService service) {
			return Services.Remove(service);
		}
	}
}
