/// <summary>
/// A message type paired with an untyped payload, which may be null.
/// </summary>
public class Message
{
    public MessageType type;
    public object data;

    public Message(MessageType type, object data)
    {
        this.type = type;
        this.data = data;
    }
}
