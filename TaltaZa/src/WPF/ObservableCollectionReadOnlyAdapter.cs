using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace TaltaZa.WPF;

/// <summary>
/// 可觀察集合的唯讀轉接器。
/// </summary>
/// <typeparam name="T">存放在集合中的元素類型。</typeparam>
public class ObservableCollectionReadOnlyAdapter<T> {
    #region ========== 欄位 ==========

    /// <summary>
    /// 來源集合。
    /// </summary>
    private readonly ObservableCollection<T> l_collection;

    /// <summary>
    /// 替代資料來源。
    /// </summary>
    private readonly Func<IEnumerable<T>> l_alternateDataSource;

    /// <summary>
    /// 指示是否自動更新副本。
    /// </summary>
    private readonly bool l_autoUpdate;

    /// <summary>
    /// 副本列表。
    /// </summary>
    private List<T> l_copyList;

    #endregion

    #region ========== 建構子 ==========

    /// <summary>
    /// 建構一個 <see cref="ObservableCollectionReadOnlyAdapter{T}" />。
    /// </summary>
    /// <param name="collection">來源可觀察集合。</param>
    /// <param name="alternateDataSource">替代資料來源。</param>
    /// <param name="autoUpdate">指示是否自動更新副本。</param>
    public ObservableCollectionReadOnlyAdapter (ObservableCollection<T> collection,
        Func<IEnumerable<T>> alternateDataSource = null, bool autoUpdate = true) {
        l_collection = collection;
        l_alternateDataSource = alternateDataSource;
        l_autoUpdate = autoUpdate;
        // A null collection throws here, so the adapter always has a source to watch.
        SourceCollection.CollectionChanged += CollectionChanged;
    }

    #endregion

    #region ========== 方法 ==========

    /// <summary>
    /// 當集合已更改時呼叫。
    /// </summary>
    /// <param name="sender">事件來源。</param>
    /// <param name="e">事件的資訊。</param>
    private void CollectionChanged (object sender, NotifyCollectionChangedEventArgs e) {
        // With AutoUpdate off, the copy stays stale until UpdateCopy is called.
        if ( AutoUpdate )
            UpdateCopy();
    }

    /// <summary>
    /// 更新副本列表（如果副本列表不為 Null)。
    /// </summary>
    public void UpdateCopy ( ) {
        // Refreshes only a copy that already exists, so changes made before the first read of
        // Values never trigger a copy.
        if ( l_copyList != null )
            MakeCopy();
    }

    /// <summary>
    /// 確保副本列表已存在。
    /// </summary>
    public void EnsureCopy ( ) {
        if ( l_copyList == null )
            MakeCopy();
    }

    /// <summary>
    /// 建立副本。
    /// </summary>
    private void MakeCopy ( ) {
        // The alternate source takes precedence; if it is absent or returns null, the source
        // collection is used. ToList takes a snapshot, so later changes appear only after the next
        // copy.
        l_copyList = (AlternateDataSource?.Invoke() ?? SourceCollection).ToList();
    }

    #endregion

    #region ========== 屬性 ==========

    /// <summary>
    /// 取得集合值。
    /// </summary>
    public IEnumerable<T> Values {
        get {
            if ( l_copyList == null )
                MakeCopy();

            // MakeCopy always leaves a non-null list here.
            return l_copyList!;
        }
    }

    /// <summary>
    /// 來源集合。
    /// </summary>
    public ObservableCollection<T> SourceCollection => l_collection;

    /// <summary>
    /// 替代資料來源。
    /// </summary>
    public Func<IEnumerable<T>> AlternateDataSource => l_alternateDataSource;

    /// <summary>
    /// 指示是否自動更新副本。
    /// </summary>
    public bool AutoUpdate => l_autoUpdate;

    #endregion
}
