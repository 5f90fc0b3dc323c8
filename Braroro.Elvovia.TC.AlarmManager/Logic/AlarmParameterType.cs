/*
 * Names which alarm parameter IInformationFromParameter.GetValue is asked to read.
 */
namespace Braroro.Elvovia.TC.AlarmManager.Logic
{
    public enum AlarmParameterType
    {
        AlarmType,
        TypeId,
        ObjId
    }
}
