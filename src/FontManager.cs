/*
 * Loads a font embedded as a manifest resource of the running assembly and returns it at the given
 * size. The resource bytes are copied into unmanaged memory from AllocCoTaskMem and registered
 * with a new PrivateFontCollection. The first family of that collection backs the returned Font.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

public class FontManager
{
    public static Font LoadCustomFont(string fontResourceName, float fontSize)
    {
        // 获取字体资源流
        Stream fontStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fontResourceName);
        if (fontStream == null)
        {
            // A null stream means no manifest resource has exactly this name, and it is reported
            // as a FileNotFoundException naming it.
            throw new FileNotFoundException($"Font resource '{fontResourceName}' not found.");
        }

        // 将字体资源加载到内存
        byte[] fontData = new byte[fontStream.Length];
        fontStream.Read(fontData, 0, fontData.Length);
        fontStream.Dispose();

        // 分配非托管内存
        IntPtr fontMemory = Marshal.AllocCoTaskMem(fontData.Length);
        Marshal.Copy(fontData, 0, fontMemory, fontData.Length);

        // 创建字体集合并加载内存中的字体
        PrivateFontCollection privateFonts = new PrivateFontCollection();
        privateFonts.AddMemoryFont(fontMemory, fontData.Length);

        // 创建字体对象
        return new Font(privateFonts.Families[0], fontSize);
    }
}
