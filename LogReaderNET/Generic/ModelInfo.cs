/*
 * Holds a device's model identity: the constructor sets only the device model, and SetModel fills
 * base, parent and model later, so those three stay null until it is called.
 */
namespace LogReaderNET.Generic
{
    public class ModelInfo
    {
        public string BaseModel { get; set; }
        public string ParentModel { get; set; }
        public string Model { get; set; }
        public string DeviceModel { get; set; }

        public ModelInfo(string deviceModel)
        {
            DeviceModel = deviceModel;
        }

        public void SetModel(string baseModel, string parentModel, string model)
        {
            BaseModel = baseModel;
            ParentModel = parentModel;
            Model = model;
        }
    }
}
