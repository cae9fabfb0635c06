/// <summary>
/// Common base: ser takes a Json value pointer, setPosition an offset, and print runs the job.
/// </summary>
abstract class Printer
{
    public abstract unsafe int ser(Json.Value* value);
    public abstract void setPosition(float x, float y);
    public abstract int print();
}
