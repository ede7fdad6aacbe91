// Saves a System.Random inside the save records as nothing and loads it as a new Random:
// Mono's Random is not serialisable, and the games only need a working generator after a load.
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrainTrainer
{
    class Tiger_Random_Surrogate : ISerializationSurrogate
    {
        /// <summary>
        /// The formatter for Tiger_Game_System.SaveToStream/LoadFromStream.
        /// </summary>
        public static BinaryFormatter CreateFormatter()
        {
            SurrogateSelector hSelector = new SurrogateSelector();
            hSelector.AddSurrogate(typeof(Random), new StreamingContext(StreamingContextStates.All), new Tiger_Random_Surrogate());
            BinaryFormatter hFormatter = new BinaryFormatter();
            hFormatter.SurrogateSelector = hSelector;
            return hFormatter;
        }

        public void GetObjectData(object hObject, SerializationInfo hInfo, StreamingContext xContext)
        {
        }

        public object SetObjectData(object hObject, SerializationInfo hInfo, StreamingContext xContext, ISurrogateSelector hSelector)
        {
            return new Random();
        }
    }
}
