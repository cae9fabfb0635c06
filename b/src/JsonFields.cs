using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using QRCoder;

/// <summary>
/// Fills the public fields of a print object from a JSON value whose keys are the field names:
/// text, whole numbers, numbers (also given as text) and lists of such objects.
/// </summary>
static class JsonFields
{
    public static unsafe void Fill(object target, Json.Value* value)
    {
        foreach (FieldInfo field in target.GetType().GetFields())
        {
            Json.Value member = value->get(field.Name);
            if (field.FieldType == typeof(string))
                field.SetValue(target, member.asString());
            else if (field.FieldType == typeof(int))
                field.SetValue(target, member.asInt());
            else if (field.FieldType == typeof(double))
                field.SetValue(target, member.asDouble());
            else if (field.GetValue(target) is IList)
            {
                IList list = (IList)field.GetValue(target);
                for (int i = 0; i < member.size(); ++i)
                {
                    object item = Activator.CreateInstance(field.FieldType.GetGenericArguments()[0]);
                    Json.Value element = member.get(i);
                    Fill(item, &element);
                    list.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Sets the page's unit to a hundredth of an inch (0.72 point), the unit the layouts are in,
    /// stated so that every print surface draws text and lines at the same scale.
    /// </summary>
    public static void HundredthsOfAnInch(Graphics g)
    {
        g.PageUnit = GraphicsUnit.Point;
        g.ScaleTransform(0.72f, 0.72f);
    }

    /// <summary>Draws the QR code of text as a square of the given side, its corner at point.</summary>
    public static void DrawQRCode(Graphics g, string text, PointF point, float side, Brush brush)
    {
        var modules = new QRCodeGenerator().CreateQrCode(text, QRCodeGenerator.ECCLevel.M).ModuleMatrix;
        float cell = side / modules.Count;
        for (int y = 0; y < modules.Count; ++y)
            for (int x = 0; x < modules.Count; ++x)
                if (modules[y][x])
                    g.FillRectangle(brush, point.X + x * cell, point.Y + y * cell, cell, cell);
    }
}
