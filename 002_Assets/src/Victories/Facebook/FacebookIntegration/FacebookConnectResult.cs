// The outcome of a Facebook sign-in: whether it worked and the player's profile as Facebook gives it.
public class FacebookConnectResult
{
    public bool success;
    public bool isTimeOut;
    public bool isInterrupt;
    public string errorMessage;

    public string id;
    public string email;
    public string name;
    public string birthday;
    public string gender;
    public string locale;
    public string timezone;
    public string agerange_min;
    public string agerange_max;
}
