using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    /**
     * \brief Assists when saving data that contains multiple references to class instances or they will be attempted to be saved seperately!
     * This class is how we make sure that we only save the same instance all the references to which are the same, otherwise we actually
     * save two, or more, copies when we serialize them and we won't be able to share the same instance correctly.
     * This class implements the singleton pattern, so it is called like this:
     * Tiger_Handle_Saver.Instance.
     * Only one can exist at once.
     */
    class Tiger_Handle_Saver
    {
        #region Variables
        protected static Tiger_Handle_Saver s_hInstance = null;

        protected List<Object>                          m_hlxObjectList;
        protected List<Tiger_Saveable>                  m_hlxSaveableList;
        protected List<Tiger_Saveable_No_Serialization> m_hlxSaveableNoSerializationList;

        protected Int32                                 m_iObjectListPos;
        protected Int32                                 m_iSaveableListPos;
        protected Int32                                 m_iSaveableNoSerializationListPos;
        #endregion

        #region Methods
        public static void Create()
        {
            s_hInstance = new Tiger_Handle_Saver();
        }

        public static void Destroy()
        {
            if (s_hInstance is IDisposable)
            {
                ((IDisposable)s_hInstance).Dispose();       // Clean up handles etc.
            }
            s_hInstance = null;
        }

        /**
         * \brief Accessor for Tiger_Handle_Saver class Instance.
         * \return Tiger_Handle_Saver handle Instance.
         */
        public static Tiger_Handle_Saver Instance
        {
            get
            {
                return s_hInstance;
            }
        }

        /**
         * \brief Save a serialized object and it's index relative to other objects.
         * \param hObject Object to serialize.
         * \param hStream Output Stream.
         * \param hWriter File stream.
         * \return INTEGER The identification index.
         */
        public Int32 SaveSerializableHandle( Object hObject, Stream hStream, BinaryWriter hWriter, IFormatter hFormatter )
        {
            Int32 iResult = -1;

            for (Int32 iIndex = 0; iIndex < m_hlxObjectList.Count; iIndex++)
            {
                if (object.ReferenceEquals(m_hlxObjectList[iIndex], hObject))
                {
                    iResult = iIndex;
                    break;
                }
            }

            hWriter.Write( iResult );

            if (iResult == -1)
            {
                // Add to the list first just in case there is an infinite loop of saving!
                m_hlxObjectList.Add(hObject);

                // Now serialize this reference. 
                hFormatter.Serialize(hStream, hObject);
            }

            return iResult;
        }

        /// <summary>
        /// Save a serialized object array and each item's index relative to other objects.
        /// </summary>
        /// <param name="haxArray">Array of objects to serialze.</param>
        /// <param name="hStream">Output Stream.</param>
        /// <param name="hWriter">File stream.</param>
        public void SaveSerializableHandleArray(Object[] haxArray, Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            Int32 iSize;
            
            if( haxArray == null )
            {
                hWriter.Write( -2 );
            }
            else
            {
                iSize = haxArray.Length;

                hWriter.Write( iSize );

                for (Int32 iIndex = 0; iIndex < haxArray.Length; iIndex++)
                {
                    SaveSerializableHandle(haxArray[iIndex], hStream, hWriter, hFormatter);
                }
            }
        }

        /**
         * \brief Save a given Tiger_Saveable and it's index relative to other objects saved, or -1 if it is a unique object.
         * \param hObject Object to save.
         * \param hStream Stream to save to.
         * \return INTEGER The identification index.
         */
        public Int32 SaveHandle(Tiger_Saveable hObject, Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            Int32 iResult = -1;

            for (Int32 iIndex = 0; iIndex < m_hlxSaveableList.Count; iIndex++)
            {
                if ( Object.ReferenceEquals(m_hlxSaveableList[iIndex], hObject))
                {
                    iResult = iIndex;
                    break;
                }
            }

            hWriter.Write( iResult );

            if (iResult == -1)
            {
                // Add to the list first just in case there is an infinite loop of saving!
                m_hlxSaveableList.Add( hObject );

                // Now actually save the item.
                hObject.SaveToStream(hStream, hWriter, hFormatter);
            }

            return iResult;
        }

        /**
         * \brief Save a given Tiger_Saveable_No_Serialization and it's index relative to other objects saved, or -1 if it is a unique object.
         * \param hObject Object to save.
         * \param hStream Stream to save to.
         * \return INTEGER The identification index.
         */
        public Int32 SaveHandleNoSerialization(Tiger_Saveable_No_Serialization hObject, Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            Int32 iResult = -1;

            for (Int32 iIndex = 0; iIndex < m_hlxSaveableNoSerializationList.Count; iIndex++)
            {
                if ( Object.ReferenceEquals(m_hlxSaveableNoSerializationList[iIndex], hObject) )
                {
                    iResult = iIndex;
                    break;
                }
            }

            hWriter.Write( iResult );

            if (iResult == -1)
            {
                // Add to the list first just in case there is an infinite loop of saving!
                m_hlxSaveableNoSerializationList.Add(hObject);

                // Now actually save the item.
                hObject.SaveToStream(hWriter);
            }

            return iResult;
        }

        /// <summary>
        /// Load a serialized handle, either by reading a serialized version, or by
        /// taking a reference to our previously loaded version.
        /// </summary>
        /// <param name="hStream">Stream to load from.</param>
        /// <param name="hReader">File reader.</param>
        /// <param name="hFormatter">Serializer.</param>
        /// <returns>The handle.</returns>
        public Object LoadSerializableHandle(Stream hStream, BinaryReader hReader, IFormatter hFormatter )
        {
            Object hObject = null;          // Reference to object.
            Int32 iResult = hReader.ReadInt32();       // Index in list to look up, or -1 if new object.

            if (iResult == -1)
            {
                hObject = hFormatter.Deserialize(hStream);
                // Add to the list first just in case there is an infinite loop of saving!
                m_hlxObjectList.Add( hObject );
            }
            else
            {
                hObject = m_hlxObjectList[ iResult ];
            }
            return hObject;
        }

        /// <summary>
        /// Read the length of a saved array.
        /// </summary>
        /// <param name="hStream">Stream to read from.</param>
        /// <param name="hReader">File reader.</param>
        /// <param name="hFormatter">Deserializer.</param>
        /// <returns>The length.</returns>
        public Int32 LoadSerializableHandleArrayLength(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            Int32 iResult = hReader.ReadInt32();

            return iResult == -2 ? 0 : iResult;          // Return number of handles.
        }

        /// <summary>
        /// Load a serialized handle array, either by reading a serialized version, or by
        /// taking a reference to our previously loaded version.
        /// </summary>
        /// <param name="hStream">Stream to load from.</param>
        /// <param name="hReader">File reader.</param>
        /// <param name="hFormatter">Serializer.</param>
        /// <returns>The handle.</returns>
        public Object[] LoadSerializableHandleArray(Object[] haxArray, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            if( haxArray != null )
            {
                for (Int32 iIndex = 0; iIndex < haxArray.Length; iIndex++)
                {
                    haxArray[iIndex] = LoadSerializableHandle(hStream, hReader, hFormatter);
                }

                return haxArray.Length > 0 ? haxArray : null;
            }

            return null;
        }

        /**
         * \brief Load an object, either by retrieving it from the store (if it was already loaded) or by reading it in.
         * \param hObject Object instance to read data into while loading. May be purely a placeholder of the right type if it has not been saved before.
         * \param hStream Stream to load from.
         * \return The loaded object.
         */
        public Tiger_Saveable LoadHandle(Tiger_Saveable hObject, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            Int32 iResult = hReader.ReadInt32();  // Index in list to look up, or -1 if new object.

            if (iResult == -1)
            {
                // Add to the list first just in case there is an infinite loop of saving!
                m_hlxSaveableList.Add(hObject);

                hObject.LoadFromStream(hStream, hReader, hFormatter);
            }
            else
            {
                hObject = m_hlxSaveableList[iResult];               
            }

            return hObject;
        }

        /**
         * \brief Load an object, either by retrieving it from the store (if it was already loaded) or by reading it in.
         * \param hObject Object instance to read data into while loading. May be purely a placeholder of the right type if it has not been saved before.
         * \param hStream Stream to load from.
         * \return The loaded object.
         */
        public Tiger_Saveable_No_Serialization LoadHandleNoSerialization(Tiger_Saveable_No_Serialization hObject, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            Int32 iResult = hReader.ReadInt32();  // Index in list to look up, or -1 if new object.

            if( iResult == -1)
            {
                // Add to the list first just in case there is an infinite loop of saving!
                m_hlxSaveableNoSerializationList.Add(hObject);

                hObject.LoadFromStream(hReader);
            }
            else
            {
                hObject = m_hlxSaveableNoSerializationList[iResult];
            }

            return hObject;
        }

        /// <summary>
        /// Add a serialziable handle into the saver so that it does not get saved again (when trying to save, through loading).
        /// </summary>
        /// <param name="hObject">Handle to add.</param>
        public void AddSerializableHandle(Object hObject)
        {
            m_hlxObjectList.Add(hObject);
        }

        /// <summary>
        /// Add a handle into the saver so that it does not get saved again (when trying to save, through loading).
        /// </summary>
        /// <param name="hObject">Handle to add.</param>
        public void AddHandle(Tiger_Saveable hObject)
        {
            m_hlxSaveableList.Add(hObject);
        }

        /// <summary>
        /// Add a non serializable handle into the saver so that it does not get saved again (when trying to save, through loading).
        /// </summary>
        /// <param name="hObject">Handle to add.</param>
        public void AddHandleNoSerialization(Tiger_Saveable_No_Serialization hObject)
        {
            m_hlxSaveableNoSerializationList.Add(hObject);
        }
        #endregion

        protected Tiger_Handle_Saver()
        {
            m_hlxObjectList = new List<Object>(16);
            m_hlxSaveableList = new List<Tiger_Saveable>(16);
            m_hlxSaveableNoSerializationList = new List<Tiger_Saveable_No_Serialization>(16);

            m_iObjectListPos = 0;
            m_iSaveableListPos = 0;
            m_iSaveableNoSerializationListPos = 0;

            s_hInstance = this;
        }
    }
}
