/*
 * Two script objects for pipes. PipeInExposable hands incoming data to the script unchanged.
 * PipeOutExposable's trigger serializes data to JSON and signals it with the pipe label, using a
 * publisher tied to the script app ID.
 */
using WelmeRel.Online.Event;
using Jint.Json;

namespace WelmeRel.Online.Scripting
{
    public class PipeInExposable : Exposable
    {
        public PipeInExposable(object data)
        {
            _data = data;
        }

        [EditorDescription("Incoming data as JSON object")]
        [CustomEditorInputElement(EditorInputElement.TextArea)]
        public object data
        {
            get
            {
                return _data;
            }
        }

        private object _data;
    }

    // From pipe out script
    public class PipeOutExposable : Exposable
    {
        public PipeOutExposable(int iScriptAppID)
        {
            _iScriptAppID = iScriptAppID;
        }

        [EditorDescription("Trigger a Pipe click script")]
        public void trigger(string pipeLabel, object data)
        {
            // A new manager is created on every trigger call. It is not kept between calls.
            var manager = new Privitix.ObjectEvent.ObjectEventManager();
            // The data is serialized to a JSON string before the signal is sent, so the receiver
            // gets text and not the script object.
            manager.Signal(new PipeClickScriptPublisher(_iScriptAppID), pipeLabel, JsonConverter.Serialize(data));
        }

        private int _iScriptAppID;
    }
}
