/// <summary>
/// The two HTTP methods RequestManager sends: GET, or POST with a JSON body.
/// </summary>
public enum RequestMethod
{
    GET,
    POST
}
