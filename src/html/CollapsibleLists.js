/* Opens and closes the nested lists under ul.collapsibleList in the message detail pages. An item
   with a nested list takes the class collapsibleListOpen or collapsibleListClosed, and a click on
   it switches between the two. */
var CollapsibleLists = (function () {
  function forEachParentItem(action) {
    var lists = document.querySelectorAll('ul.collapsibleList');
    for (var i = 0; i < lists.length; i++) {
      var items = lists[i].getElementsByTagName('li');
      for (var j = 0; j < items.length; j++) {
        if (items[j].getElementsByTagName('ul').length > 0) {
          action(items[j]);
        }
      }
    }
  }

  function setOpen(item, open) {
    item.className = item.className.replace(/\s*collapsibleList(Open|Closed)/g, '') +
      (open ? ' collapsibleListOpen' : ' collapsibleListClosed');
    for (var child = item.firstChild; child; child = child.nextSibling) {
      if (child.nodeName === 'UL') {
        child.style.display = open ? 'block' : 'none';
      }
    }
  }

  function toggle(event) {
    var target = event.target;
    while (target.nodeName !== 'LI') {
      target = target.parentNode;
    }
    if (target === this) {
      setOpen(this, /collapsibleListClosed/.test(this.className));
    }
  }

  return {
    apply: function () {
      forEachParentItem(function (item) {
        item.addEventListener('click', toggle);
        setOpen(item, false);
      });
    },
    expandAll: function () {
      forEachParentItem(function (item) { setOpen(item, true); });
    },
    collapseAll: function () {
      forEachParentItem(function (item) { setOpen(item, false); });
    }
  };
})();
