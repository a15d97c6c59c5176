namespace DalleNia.Events {
	public abstract class EventBase {
	}
}
