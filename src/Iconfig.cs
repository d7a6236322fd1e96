namespace QualaTor
{
    using System.Collections.Generic;

    /// <summary>
    /// Ordered from Low (0) to High (2).
    /// </summary>
    public enum AwareLevel : int
    {
        Low,
        Slight,
        High,
    }

    /// <summary>
    /// 这是一个配置文件节点的信息
    /// </summary>
    public interface IConfigItemProtocol
    {
        /// <summary>
        /// 此项的父Section
        /// </summary>
        IConfigSectionProtocol Parent { get; }

        /// <summary>
        /// 节点的名称，根据传入的惟一属性，结合传入的参数名称自动得到
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 返回节点的某项属性的值，不知道自己的属性时使用。
        /// </summary>
        string this[string name] { get; }

        string Value { get; set; }

        int IntValue { get; set; }

        long LongValue { get; set; }

        double DoubleValue { get; set; }

        bool BoolValue { get; set; }
    }
    /// <summary>
    /// A config section tree: nested sections, items, lookup by attributes and removal.
    /// </summary>
    public interface IConfigSectionProtocol
    {
        /// <summary>
        /// 节典型声明：如Syble的声明，Devices的声明<br />
        /// 典型声明中的name属性为该节的名称属性
        /// </summary>
        string SectionName { get; }

        /// <summary>
        /// 节的名称，根据传入的惟一属性，结合传入的name典型属性值自动得到
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 父节，根声明的父节为空
        /// </summary>
        IConfigSectionProtocol ParentSection { get; }

        /// <summary>
        /// 返回节的某项属性的值，不知道属性时使用
        /// </summary>
        string this[string name] { get; set; }

        /// <summary>
        /// 里面的节的个数
        /// </summary>
        int SectionCount { get; }

        /// <summary>
        /// 里面的节的集合
        /// </summary>
        IEnumerable<IConfigSectionProtocol> Sections { get; }

        /// <summary>
        /// 里面的项的个数
        /// </summary>
        int ItemCount { get; }

        /// <summary>
        /// 里面的项的集合
        /// </summary>
        IEnumerable<IConfigItemProtocol> Items { get; }

        /// <summary>
        /// 根据传入的节的名称返回节
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        IConfigSectionProtocol GetSectionByName(string name);

        /// <summary>
        /// 获取指定属性分别等于特定值的节
        /// </summary>
        /// <param name="secName">节的名称</param>
        /// <param name="attName">属性的名称</param>
        /// <param name="attValue">属性的值</param>
        /// <returns></returns>
        IConfigSectionProtocol GetSection(string secName, string attName, string attValue);

        /// <summary>
        /// 根据传入的节的名称返回项（节中的所有项）
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        IConfigItemProtocol GetItemByName(string name);

        /// <summary>
        /// 根据属性为attName的值为attValue，且节的名称为itemName返回节中项
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="attName"></param>
        /// <param name="attValue"></param>
        /// <returns></returns>
        IConfigItemProtocol GetItem(string itemName, string attName, string attValue);
        /// <summary>
        /// 根据项的名称来读取对应项的值。
        /// </summary>
        /// <param name="itemName">项的名称，这里就是该项的惟一属性</param>
        /// <returns></returns>
        string GetItemValue(string itemName);
        /// <summary>
        /// 根据项的名称来读取对应项的值。
        /// </summary>
        /// <param name="itemName">项的名称，这里就是该项的惟一属性</param>
        /// <param name="defWhenFault">当获取出问题时候，返回该值</param>
        /// <returns></returns>
        int GetItemValue(string itemName, int defWhenFault);

        /// <summary>
        /// 根据项的名称来读取对应项的值。
        /// </summary>
        /// <param name="itemName">项的名称，这里就是该项的惟一属性</param>
        /// <param name="defWhenFault">当获取出问题时候，返回该值</param>
        /// <returns></returns>
        long GetItemValue(string itemName, long defWhenFault);

        /// <summary>
        /// 根据项的名称来读取对应项的值。
        /// </summary>
        /// <param name="itemName">项的名称，这里就是该项的惟一属性</param>
        /// <param name="defWhenFault">当获取出问题时候，返回该值</param>
        /// <returns></returns>
        double GetItemValue(string itemName, double defWhenFault);

        /// <summary>
        /// 根据项的名称来读取对应项的值。
        /// </summary>
        /// <param name="itemName">项的名称，这里就是该项的惟一属性</param>
        /// <param name="defWhenFault">当获取出问题时候，返回该值</param>
        /// <returns></returns>
        bool GetItemValue(string itemName, bool defWhenFault);

        /// <summary>
        /// 添加一个新的具有特定名称的节到此Section下面，并返回新建节
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        IConfigSectionProtocol AddNewSection(string sectionName);

        /// <summary>
        /// 添加一个新的具有特定名称的节到此Section下面，并返回新建节。同时设置其属性。
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="name"></param>
        /// <param name="atts"></param>
        /// <returns></returns>
        IConfigSectionProtocol AddNewSection(string sectionName, string name, Dictionary<string, string> atts);

        /// <summary>
        /// 添加一个新的具有特定名称的项到此Section下面，并返回新建的项
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        IConfigItemProtocol AddNewItem(string itemName);


        /// <summary>
        /// 添加一个新的具有特定名称的项到此Section下面，并返回新建项。同时设置其属性。
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="atts"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        IConfigItemProtocol AddNewItem(string itemName, string name, Dictionary<string, string> atts, string value);


        /// <summary>
        /// 移除指向指定节
        /// </summary>
        void RemoveSection(string sectionName, string attName, string attValue);

        /// <summary>
        /// 移除与指定节的名称相同的节
        /// </summary>
        /// <param name="cs"></param>
        void RemoveSection(IConfigSectionProtocol cs);

        /// <summary>
        /// 移除指向指定项
        /// </summary>
        /// <param name="itemName"></param>
        void RemoveItem(string itemName, string attName, string attValue);

        /// <summary>
        /// 移除与指定项相同名称的项
        /// </summary>
        /// <param name="itm"></param>
        void RemoveItem(IConfigItemProtocol itm);

        /// <summary>
        /// 移除所有的项
        /// </summary>
        void RemoveAllItem();
        /// <summary>
        /// 移除所有的节
        /// </summary>
        void RemoveAllSection();

        /// <summary>
        /// 移除子节和项
        /// </summary>
        void RemoveAll();
    }
}
