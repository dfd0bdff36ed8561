// An event banner: its id, the page it opens and its picture's address.
public class EventData {
	public string id;
	public string urlWeb;
	public string urlImage;
}
