/*
 * Generic change delegate that passes the object and its Add, Edit or Delete operation.
 */
namespace SelvaZo
{
    public enum OperationType
    {
        Add,
        Edit,
        Delete
    }
    public delegate void ObjectChangedEventHandler<T>(T obj,OperationType operation);
}
