using System;

namespace WelneTro
{
    /// <summary>
    /// 标注枚举成员映射值的数据类型
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class TypeAttribute : Attribute
    {
        /// <summary>
        /// 映射值的数据类型
        /// </summary>
        public Type Type { get; private set; }

        public TypeAttribute(Type type)
        {
            this.Type = type;
        }
    }
}
