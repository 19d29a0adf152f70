/*
 * Contract for drawing a value's field, edit field and type by uid.
 */
namespace Assets.Scripts.Configuration
{
    public interface IEditField
    {
        void DrawField(int uid);

        void DrawEditField(int uid);

        void DrawType();
    }
}
