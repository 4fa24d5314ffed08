/*
 * Contract for types that give a JSON form and an MQTT topic.
 */
namespace PeltaZo.IoT.Hue.Interfaces
{
    public interface IMqtt
    {
        string ToJson();
        string MqttTopic();
    }
}
